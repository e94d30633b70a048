namespace Assets.Model.Base.Gameplay.SectorScene
{
    /// <summary>
    /// The sale states a skin's Status holds besides the SectorSkinTypeStatuses values, numbered
    /// after New.
    /// </summary>
    public static class SectorSkinState
    {
        public const int OutOfStock = 4;
        public const int PostStock = 5;
    }
}
