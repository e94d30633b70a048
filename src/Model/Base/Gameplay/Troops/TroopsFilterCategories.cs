namespace Assets.Model.Base.Gameplay.Troops
{
    /// <summary>
    /// The values run 0 to 10 without gaps, with AllFriendly as the default.
    /// </summary>
    public enum TroopsFilterCategories
    {
        AllFriendly = 0,
        ThisUserAll = 1,
        AllyUnitsAll = 2,
        AllyUnit = 3,
        ThisUserInBunker = 4,
        ThisUserInOtherSector = 5,
        Moving = 6,
        AllUnitsInEmitter = 7,
        AllyUnitInEmitter = 8,
        AlienTroops = 9,
        /// <summary>
        /// Client-side only; AreBunkerTroopsNecessaryToShow treats it like ThisUserAll.
        /// </summary>
        Regular = 10
    }
}
