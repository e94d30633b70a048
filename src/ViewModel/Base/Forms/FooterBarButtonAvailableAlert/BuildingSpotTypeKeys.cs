using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;

namespace Assets.ViewModel.Base.Forms.FooterBarButtonAvailableAlert
{
	/// <summary>
	/// Type ids of the buildings that open a form of their own instead of the building info.
	/// </summary>
	public static class BuildingSpotTypeKeys
	{
		public const int ViralityCenter = BuildingTypeId.BuildingIdLogisticsCenter;
		public const int ScientificCenter = BuildingTypeId.BuildingIdResearchCenter;
		public const int CommandCenter = BuildingTypeId.BuildingIdCommandCenter;
		public const int Embassy = BuildingTypeId.BuildingIdConsulate;
		public const int Radar = BuildingTypeId.BuildingIdIndustrialRadar;
		public const int Bio = BuildingTypeId.BuildingIdBioreactor;
		public const int Obelisk = BuildingTypeId.BuildingIdSkillPointCenter;
		public const int Gems = BuildingTypeId.BuildingIdGemsLab;
		public const int Bunker = BuildingTypeId.BuildingIdBunker;
		public const int Hospital = BuildingTypeId.BuildingIdHospital;
	}
}
