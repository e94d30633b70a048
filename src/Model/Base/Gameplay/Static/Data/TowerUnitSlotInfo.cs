/*
 * A tower unit slot is free when it has no Price and paid otherwise, so IsPaid always returns the
 * opposite of IsPayFree.
 */
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Json;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class TowerUnitSlotInfo
    {
        [JsonAttribute("i")] public int Id;
        [JsonAttribute("p")] public Resources Price;

        public bool IsPayFree()
        {
            return Price == null;
        }

        public bool IsPaid()
        {
            return !IsPayFree();
        }
    }
}
