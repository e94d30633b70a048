/*
 * Holds a tower location's stored state under short serialized keys and keeps two parts of it
 * consistent. Resource transfers are kept newest first and trimmed to a fixed length. When the
 * level changes, the unit slot list is rebuilt from the static per-level table. Occupants carry
 * over by list position, and purchases carry over by matching gold price. Slots are looked up by
 * their static slot id, not by list position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Json;

namespace Assets.Model.Base.Gameplay.Locations.Towers
{
    public class LocationTowerData
    {
        /// <summary>
        /// Upper bound on ResourceTransferHistory length, enforced by AddResourcesHistory.
        /// </summary>
        public const int ResourceTransferHistoryMaxCount = 30;

        [JsonAttribute("l")]
        public int Level;

        [JsonAttribute("r")]
        public Resources Resources;

        [JsonAttribute("h")]
        public List<ResourceTransfer> ResourceTransferHistory;

        [JsonAttribute("c")]
        public DateTime? ConsumptionStartTime;

        [JsonAttribute("d")]
        public DateTime? LastDowngradeTime;

        [JsonAttribute("z")]
        public DateTime? LastTowerGuardAttackTime;

        [JsonAttribute("y")]
        public DateTime? NextTowerGuardAttackTime;

        [JsonAttribute("i")]
        public bool NextTowerGuardAttackIsIntelligence;

        [JsonAttribute("p")]
        public double GuardPowerLimit;

        [JsonAttribute("a")]
        public double Antigen;

        [JsonAttribute("m")]
        public List<AntigenMutation> AntigenMutationHistory;

        [JsonAttribute("t")]
        public List<AntigenTransfer> AntigenTransferHistory;

        [JsonAttribute("o")]
        public List<TroopsTransfer> TroopsTransferHistory;

        [JsonAttribute("s")]
        public List<TowerUnitSlot> UnitSlots;

        [JsonAttribute("n")]
        public long Number;

        public void AddResourcesHistory(ResourceTransfer item)
        {
            if (ResourceTransferHistory == null)
            {
                ResourceTransferHistory = new List<ResourceTransfer>();
            }

            // Index 0 is the newest entry. Example: with 30 entries, inserting a 31st gives count
            // 1, so RemoveRange(30, 1) drops the single oldest entry at the tail.
            ResourceTransferHistory.Insert(0, item);

            if (ResourceTransferHistory.Count > ResourceTransferHistoryMaxCount)
            {
                var count = ResourceTransferHistory.Count - ResourceTransferHistoryMaxCount;
                ResourceTransferHistory.RemoveRange(ResourceTransferHistory.Count - count, count);
            }
        }

        public void UpgradeUnitSlotsToCurrentLevel()
        {
            // Level is one-based while the static table is zero-based; a missing table or an
            // out-of-range level leaves the slots untouched.
            var levelIndex = Level - 1;

            var unitSlotsByLevel = StaticData.Current.TowerData.TowerUnitSlotsByLevel;
            if (unitSlotsByLevel == null || levelIndex < 0 || levelIndex >= unitSlotsByLevel.Length)
            {
                return;
            }

            var levelSlots = unitSlotsByLevel[levelIndex];

            if (UnitSlots == null)
            {
                UnitSlots = new List<TowerUnitSlot>();
            }

            // Snapshot of the previous slots, taken before Clear empties the same list object.
            var oldSlots = new List<TowerUnitSlot>(UnitSlots);
            UnitSlots.Clear();

            foreach (var slotInfo in levelSlots)
            {
                // Fresh slots follow the level table's order, and only pay-free slots start as
                // bought.
                UnitSlots.Add(new TowerUnitSlot(slotInfo.Id, slotInfo.IsPayFree()));
            }

            var oldPaidPrices = new List<double>();

            for (var i = 0; i < oldSlots.Count; i++)
            {
                var oldSlot = oldSlots[i];
                // Occupants move by list position: old slot i's user goes to new slot i, which is
                // then marked bought.
                if (oldSlot.UserId != null)
                {
                    UnitSlots[i].UserId = oldSlot.UserId.Value;
                    UnitSlots[i].Bought = true;
                }

                // Each bought paid slot adds its gold price to a pool that the next loop spends.
                if (oldSlot.Bought)
                {
                    var oldSlotInfo = StaticData.Current.TowerData.GetUnitSlotById(oldSlot.SlotId);
                    if (oldSlotInfo != null && oldSlotInfo.IsPaid())
                    {
                        oldPaidPrices.Add(oldSlotInfo.Price.GoldMoney);
                    }
                }
            }

            for (var i = 0; i < UnitSlots.Count; i++)
            {
                if (oldPaidPrices.Count == 0)
                {
                    break;
                }

                var newSlotInfo = levelSlots[i];
                // A paid new slot is marked bought when its price is in the pool, consuming one
                // matching entry. Example: a pool of 100 and 200 with new paid slots priced 100,
                // 200 and 300 leaves the first two bought and 300 unbought.
                if (newSlotInfo.IsPaid() && oldPaidPrices.Contains(newSlotInfo.Price.GoldMoney))
                {
                    UnitSlots[i].Bought = true;
                    oldPaidPrices.Remove(newSlotInfo.Price.GoldMoney);
                }
            }
        }

        public TowerUnitSlot GetUnitSlot(int id)
        {
            // Linear search by SlotId that returns the first match, or null when the list is null
            // or holds no such id.
            if (UnitSlots == null)
            {
                return null;
            }

            foreach (var towerUnitSlot in UnitSlots)
            {
                if (towerUnitSlot.SlotId == id)
                {
                    return towerUnitSlot;
                }
            }

            return null;
        }
    }
}
