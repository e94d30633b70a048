namespace Assets.Model.Base.Gameplay.DatabaseEntities
{
	/// <summary>
	/// The kinds of static data StaticData.GetInfo looks up.
	/// </summary>
	public enum StaticDataType
	{
		Technologies
	}
}
