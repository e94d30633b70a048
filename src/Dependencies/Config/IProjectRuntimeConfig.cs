namespace Assets.Dependencies.Config
{
	/// <summary>
	/// Marks a config asset that ships with the game and is read at run time (Resources/Config/).
	/// </summary>
	public interface IProjectRuntimeConfig
	{
	}

	/// <summary>
	/// Marks a config asset that only the editor reads (ResourcesStatic/Editor/Config/).
	/// </summary>
	public interface IProjectEditorConfig
	{
	}
}
