/*
 * Holds a building, the part of its hourly mining diverted into its own storage, and that
 * storage's cap; CalculateSectorResources creates it, and UpdateLocalStorages and ApplyThreshold
 * read it.
 */
namespace Assets.Model.Base.Gameplay.Normalization {
    using Common;
    using Common.SceneObjects;

    public class LocalStorageBuilding {
        public readonly SceneObject Building;
        public readonly Resources MiningPerHour;
        public readonly Resources Limit;

        public LocalStorageBuilding(SceneObject building, Resources miningPerHour, Resources limit) {
            Building = building;
            MiningPerHour = miningPerHour;
            Limit = limit;
        }
    }
}
