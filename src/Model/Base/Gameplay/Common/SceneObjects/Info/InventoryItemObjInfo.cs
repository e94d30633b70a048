using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Inventory;
using Assets.Model.Base.Gameplay.Inventory.Data;

namespace Assets.Model.Base.Gameplay.Common.SceneObjects.Info {
    /// <summary>
    /// State of one inventory item: its slot, when it was issued, whether it is still sealed, and
    /// the base bonuses it was issued with.
    /// </summary>
    public class InventoryItemObjInfo : IUpdatable<InventoryItemObjInfo> {
        [JsonAttribute("s")]
        public int? SlotId;
        [JsonAttribute("t")]
        public DateTime IssueTime;
        [JsonAttribute("e")]
        public bool Sealed;
        [JsonAttribute("l")]
        public int MinUserLevel;
        [JsonAttribute("a")]
        public double BaseAttackBonus;
        [JsonAttribute("d")]
        public double BaseDefenseBonus;

        /// <summary>
        /// The troop groups the item's bonus goes to, as it was issued.
        /// </summary>
        [JsonAttribute("g")]
        public List<int> BonusTargets = new List<int>();

        /// <summary>
        /// The base defence bonus, the armour the item gives.
        /// </summary>
        [JsonSkip]
        public double BaseArmorBonus {
            get { return BaseDefenseBonus; }
        }

        /// <summary>
        /// The item's powers beside its base bonus, as it was issued: each power's level (its
        /// existence value) by the power's id.
        /// </summary>
        [JsonAttribute("p")]
        public Dictionary<int, int> PowerLevels = new Dictionary<int, int>();

        /// <summary>
        /// The ids of the item's powers beside its base bonus.
        /// </summary>
        [JsonSkip]
        public IEnumerable<int> Powers {
            get { return PowerLevels.Keys; }
        }

        /// <summary>
        /// The attack and defence bonus the item gives at its level.
        /// </summary>
        public PowerBonus CalculateBonuses(SceneObject item) {
            return InventoryWrapperReadOnly.GetInventoryItemPowerBonus(item);
        }

        public void Update(UserEditContext user, InventoryItemObjInfo other) {
            SlotId = other.SlotId;
            IssueTime = other.IssueTime;
            Sealed = other.Sealed;
            MinUserLevel = other.MinUserLevel;
            BaseAttackBonus = other.BaseAttackBonus;
            BaseDefenseBonus = other.BaseDefenseBonus;
            BonusTargets = other.BonusTargets;
            PowerLevels = other.PowerLevels;
        }

        public int CalcHash() {
            unchecked {
                int hash = SlotId.GetHashCode();
                hash = hash * 397 ^ IssueTime.GetHashCode();
                hash = hash * 397 ^ Sealed.GetHashCode();
                hash = hash * 397 ^ MinUserLevel;
                hash = hash * 397 ^ BaseAttackBonus.GetHashCode();
                hash = hash * 397 ^ BaseDefenseBonus.GetHashCode();
                return hash;
            }
        }
    }
}
