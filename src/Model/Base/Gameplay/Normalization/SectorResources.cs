/*
 * Container for a sector's resource limits and rates. NEventLight adds the troops figures to
 * RealPerHour and scales it by the elapsed hours.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Common;

namespace Assets.Model.Base.Gameplay.Normalization
{
    public class SectorResources
    {
        public Resources Limit;
        public Resources MiningPerHour;
        public Resources RealPerHour;
        public Resources RealPerHourWithoutStorage;
        public Resources BuildingConsumption;
        public List<LocalStorageBuilding> LocalStorageBuildings;
    }
}
