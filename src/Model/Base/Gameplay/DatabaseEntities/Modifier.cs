namespace Assets.Model.Base.Gameplay.DatabaseEntities
{
	/// <summary>
	/// A change to a value that Specifications.Calc works out.
	/// </summary>
	public class Modifier
	{
	}
}
