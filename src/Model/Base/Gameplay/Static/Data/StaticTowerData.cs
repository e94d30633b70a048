/*
 * Tower settings read from JSON, including per-level arrays and per-level lists of unit slots.
 * TowerUnitSlotsByLevel is indexed by level from 0. Its lookups return an empty list or null when
 * the level is outside 0 to Length minus 1, or when the array is missing.
 */
using System.Collections.Generic;
using Assets.Model.Base.Common;
using Assets.Model.Base.Gameplay.Common;
using Json;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticTowerData
    {
        [JsonAttribute("u")] public Resources[] UpgradePrice;

        [JsonAttribute("t")] public int MaximumTowerLevel;
        [JsonAttribute("a")] public double[] AntigenLimitByLevel;
        [JsonAttribute("s")] public double AntigenTransferDistanceStep;
        [JsonAttribute("w")] public double[] AntigenTransferPenaltyForDistanceSteps;
        [JsonAttribute("d")] public double AntigenTransferMaxDistance;
        [JsonAttribute("z")] public double AntigenTransferPenaltyPerTowerLevel;

        [JsonAttribute("ts")] public List<TowerUnitSlotInfo>[] TowerUnitSlotsByLevel;

        public List<int> GetPaidTowerSlotsIds(int level)
        {
            var list = new List<int>();
            // Valid levels run from 0 to Length minus 1. For example, a 3-element array accepts
            // levels 0, 1 and 2, and level 3 or -1 gives an empty list.
            if (level < 0 || TowerUnitSlotsByLevel == null || level >= TowerUnitSlotsByLevel.Length)
            {
                return list;
            }

            var infoList = TowerUnitSlotsByLevel[level];
            foreach (var info in infoList)
            {
                // A slot counts as paid when its Price is set. For example, a level holding slot 1
                // with no price and slot 2 with a price returns [2].
                if (info.IsPaid())
                {
                    list.Add(info.Id);
                }
            }

            return list;
        }

        public TowerUnitSlotInfo GetUnitSlotById(int id)
        {
            if (TowerUnitSlotsByLevel == null)
            {
                return null;
            }

            // Walks the levels from 0 upward and returns the first slot with the id. If an id
            // repeats across levels, the entry on the lowest level wins.
            foreach (var towerUnitSlotInfos in TowerUnitSlotsByLevel)
            {
                foreach (var towerUnitSlotInfo in towerUnitSlotInfos)
                {
                    if (towerUnitSlotInfo.Id == id)
                    {
                        return towerUnitSlotInfo;
                    }
                }
            }

            return null;
        }

        public TowerUnitSlotInfo GetUnitSlot(int level, int id)
        {
            // The same level bounds as GetPaidTowerSlotsIds, but this returns null instead of an
            // empty collection.
            if (TowerUnitSlotsByLevel == null || level < 0 || level >= TowerUnitSlotsByLevel.Length)
            {
                return null;
            }

            var infoes = TowerUnitSlotsByLevel[level];
            foreach (var towerUnitSlotInfo in infoes)
            {
                if (towerUnitSlotInfo.Id == id)
                {
                    return towerUnitSlotInfo;
                }
            }

            return null;
        }
    }
}
