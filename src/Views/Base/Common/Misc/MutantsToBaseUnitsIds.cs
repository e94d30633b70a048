using Assets.Model.Base.Gameplay.Troops;

namespace Assets.Views.Base.Common.Misc
{
    /// <summary>
    /// Mutant troops have no models of their own and use those of their regular troop.
    /// </summary>
    public static class MutantsToBaseUnitsIds
    {
        /// <summary>
        /// The regular troop id of a mutant troop id; any other id is returned as it is.
        /// </summary>
        public static int GetBaseUnitId(int unitId)
        {
            var typeId = (TroopsTypeId)unitId;
            return typeId.IsMutant() ? (int)typeId.ToRegular() : unitId;
        }
    }
}
