/*
 * Gives write access to the troops data that the read-only base class exposes. Missile storage and
 * the two loss lists pass straight through to TroopsData. Each add or remove changes
 * TroopsData.Troops in place and then enqueues that same collection on OnTroopsChanged, so
 * listeners receive the updated counts.
 */
namespace Assets.Model.Base.Gameplay.Units
{
    public class TroopsWrapper : TroopsWrapperReadOnly
    {
        public TroopsWrapper(Users.User user, UserWrapper wrapper)
            : base(user, wrapper)
        {

        }

        public Troops.TroopsFactoryWrapper Factory
        {
            get { return FactoryWrapper; }
        }

        public Troops.Troops MissileStorage
        {
            get { return TroopsData.MissileStorage; }
            set { TroopsData.MissileStorage = value; }
        }

        public System.Collections.Generic.List<Troops.TroopsLosses> RawLosses
        {
            get { return TroopsData.TroopsLosses; }
            set { TroopsData.TroopsLosses = value; }
        }

        public System.Collections.Generic.List<Troops.TroopsLosses> RawFreeLosses
        {
            get { return TroopsData.FreeTroopsLosses; }
            set { TroopsData.FreeTroopsLosses = value; }
        }

        public void AddTroops(Troops.Troops troops)
        {
            TroopsData.Troops.AddTroops(troops);
            // The enqueue follows the change, so the queued object already holds the new totals.
            // Every mutator below keeps this order.
            OnTroopsChanged.Enqueue(TroopsData.Troops);
        }

        public void AddTroops(int typeId, long count)
        {
            TroopsData.Troops.AddTroops(typeId,count);
            OnTroopsChanged.Enqueue(TroopsData.Troops);
        }

        public void RemoveTroops(Troops.Troops troops)
        {
            TroopsData.Troops.RemoveTroops(troops);
            OnTroopsChanged.Enqueue(TroopsData.Troops);
        }
    }
}
