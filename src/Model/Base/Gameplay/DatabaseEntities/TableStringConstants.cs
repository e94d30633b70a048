namespace Assets.Model.Base.Gameplay.DatabaseEntities
{
	/// <summary>
	/// The technologies the proto crystals offers are tied to; ToId gives their type ids. The data
	/// holds no such technologies, so the ids are ones no other type uses.
	/// </summary>
	public enum TableStringConstants
	{
		ProtoCrystalsCaravanSize = 1102,
		ProtoCrystalsFavoriteUsers = 1103,
		ProtoCrystalsDrawings = 1104
	}

	public static class TableStringConstantsExtensions
	{
		public static int ToId(this TableStringConstants constant)
		{
			return (int)constant;
		}
	}
}
