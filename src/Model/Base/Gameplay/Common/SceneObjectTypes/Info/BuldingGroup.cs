namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info

{
    /// <summary>
    /// Building group numbers as the shop tabs list them: Plan is the administrative group and
    /// Adcanced the military one; ArmyCamp and HeroMenhir are groups no other takes.
    /// </summary>
    public static class BuldingGroup

    {

        public const int Resource = (int)BuildingGroupId.Resource;

        public const int Adcanced = (int)BuildingGroupId.Military;

        public const int Plan = (int)BuildingGroupId.Administrative;

        public const int Defensive = (int)BuildingGroupId.Defensive;

        public const int ArmyCamp = 9;

        public const int HeroMenhir = 10;

    }

}
