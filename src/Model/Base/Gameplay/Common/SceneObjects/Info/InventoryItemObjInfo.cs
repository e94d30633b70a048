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
        /// The item's powers beside its base bonus: none, an item here having only the base bonus
        /// its type's levels raise.
        /// </summary>
        [JsonSkip]
        public IEnumerable<int> Powers {
            get { return new int[0]; }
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
