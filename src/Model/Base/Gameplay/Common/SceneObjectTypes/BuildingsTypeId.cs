namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes
{
	/// <summary>
	/// The auto-bunker building codes, one per troop kind; no other type takes them.
	/// </summary>
	public static class BuildingsTypeId
	{
		public const int DEFENSE_INFANTRY_BUNKER = 156;
		public const int DEFENSE_ARMORED_BUNKER = 157;
		public const int DEFENSE_ARTILLERY__BUNKER = 158;
		public const int DEFENSE_AIR__BUNKER = 159;
	}
}
