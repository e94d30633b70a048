/*
 * Builds the unit shop queue tab as four queue blocks, one each for the infantry, armoured,
 * artillery and aerospace groups, created once in Initialize. IsEmptyQueue is recomputed on troop
 * changes and is true only when none of the four groups has a first order.
 */
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;

namespace Assets.ViewModel.Base.Forms.UnitShop
{
    public class UnitShopQueueTabContext : ConstantTabContext<UnitShopBaseContext.Tab>
    {
        public readonly ContextList<UnitShopQueueItemContext> Queues = new ContextList<UnitShopQueueItemContext>();
        public readonly BoolProperty IsEmptyQueue = new BoolProperty();

        public override UnitShopBaseContext.Tab Data { get { return UnitShopBaseContext.Tab.Queue; } }

        protected override void Initialize(Model.Base.Gameplay.UserReadContext user)
        {
            // Each state gives its block the group to track and the localization key for its
            // title.
            Queues.Set(new[]
            {
                new UnitShopQueueItemContext.State
                {
                    TroopsGroupId = TroopsGroupId.Infantry,
                    NameKey = "forms-unitShop-queueTab-infantryBlock",
                },
                new UnitShopQueueItemContext.State
                {
                    TroopsGroupId = TroopsGroupId.Armoured,
                    NameKey = "forms-unitShop-queueTab-armouredBlock",
                },
                new UnitShopQueueItemContext.State
                {
                    TroopsGroupId = TroopsGroupId.Artillery,
                    NameKey = "forms-unitShop-queueTab-artilleryBlock",
                },
                new UnitShopQueueItemContext.State
                {
                    TroopsGroupId = TroopsGroupId.Aerospace,
                    NameKey = "forms-unitShop-queueTab-aerospaceBlock",
                },
            });
        }

        protected override void Subscribe(Model.Base.Gameplay.UserReadContext user)
        {
            // Only troop changes trigger the empty check here; each block subscribes to its own
            // order changes.
            Subscriber.Enable<Model.Base.Gameplay.Troops.Troops>(user.Troops.OnTroopsChanged);
        }

        protected override void Refresh(Model.Base.Gameplay.UserReadContext user)
        {
            IsEmptyQueue.Set(IsEmpty(user));
        }

        /// <summary>
        /// Returns false at the first group that has a first order, and returns true when Queues is
        /// empty.
        /// </summary>
        private bool IsEmpty(Model.Base.Gameplay.UserReadContext user)
        {
            foreach (var queue in Queues)
            {
                if (user.Troops.Factory.GetFirstOrder(queue.TroopsGroupId) != null)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
