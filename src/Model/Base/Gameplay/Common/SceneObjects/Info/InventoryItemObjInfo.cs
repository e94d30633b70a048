using System;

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

        public void Update(UserEditContext user, InventoryItemObjInfo other) {
            SlotId = other.SlotId;
            IssueTime = other.IssueTime;
            Sealed = other.Sealed;
            MinUserLevel = other.MinUserLevel;
            BaseAttackBonus = other.BaseAttackBonus;
            BaseDefenseBonus = other.BaseDefenseBonus;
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
