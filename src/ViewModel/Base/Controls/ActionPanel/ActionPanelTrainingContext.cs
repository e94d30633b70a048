/*
 * Feeds the action-panel training slot from the troop factory's orders. Refresh collects the first
 * order of each enabled troop group, builds the "in training/enabled" badge, and stores the order
 * with the least total time left. RefreshOnNormalized uses that stored order on each tick to get
 * progress and time left. When no progress is reported, it clears the bar and timer and sets
 * InProgress to false.
 */
using System;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls.ActionPanel.Items;

namespace Assets.ViewModel.Base.Controls.ActionPanel
{
    public class ActionPanelTrainingContext : RefreshableContext
    {
        #region Fields

        public readonly StringProperty TrainingBadge = new StringProperty();

        public readonly FloatProperty TrainingProgress = new FloatProperty();
        public readonly StringProperty Time = new StringProperty();
        public readonly BoolProperty InProgress = new BoolProperty();

        public readonly ActionPanelTrainingItemContext Infantry =
            new ActionPanelTrainingItemContext(TroopsGroupId.Infantry);

        public readonly ActionPanelTrainingItemContext Armoured =
            new ActionPanelTrainingItemContext(TroopsGroupId.Armoured);

        public readonly ActionPanelTrainingItemContext Artillery =
            new ActionPanelTrainingItemContext(TroopsGroupId.Artillery);

        public readonly ActionPanelTrainingItemContext Aerospace =
            new ActionPanelTrainingItemContext(TroopsGroupId.Aerospace);

        /// <summary>
        /// Chosen by Refresh from the enabled groups' first orders and read on every normalized
        /// tick.
        /// </summary>
        private TroopsOrder _nearestOrder;

        #endregion

        #region Overrides

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.EnableOnNormalized();

            Subscriber.Enable<TroopsOrder>(user.Troops.Factory.OnTroopsOrderChanged);
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            // Both values are asked of the factory for the stored order. Progress alone decides
            // whether the slot counts as in progress.
            var result = user.Troops.Factory.GetOrderTotalTimeLeft(_nearestOrder);
            var progress = user.Troops.Factory.GetOrderTotalProgress(_nearestOrder);
            if (progress != null)
            {
                TrainingProgress.Set(progress.Value/100.0f);
                // Time is shown only when more than one second is left, so a finishing order does
                // not show a zero countdown.
                Time.Set(result != null && result.Value.TotalSeconds > 1
                    ? FormatHelper.GetDateTimeString(result.Value, DateFormatModes.ThreeValues)
                    : string.Empty);
                InProgress.Set(true);
            }
            else
            {
                TrainingProgress.Set(0);
                Time.Set(string.Empty);
                InProgress.Set(false);
            }
        }

        protected override void Refresh(UserReadContext user)
        {
            var count = 0;
            // Four slots indexed by each group's numeric value. A disabled group, or one with no
            // first order, leaves its slot null, and the minimum-time lookup receives these nulls.
            var orders = new TroopsOrder[4];
            if (user.Troops.Factory.IsOrderEnabled(user, TroopsGroupId.Infantry))
            {
                count++;
                orders[(int) TroopsGroupId.Infantry] = user.Troops.Factory.GetFirstOrder(TroopsGroupId.Infantry);
            }
            if (user.Troops.Factory.IsOrderEnabled(user, TroopsGroupId.Armoured))
            {
                count++;
                orders[(int)TroopsGroupId.Armoured] = user.Troops.Factory.GetFirstOrder(TroopsGroupId.Armoured);
            }
            if (user.Troops.Factory.IsOrderEnabled(user, TroopsGroupId.Artillery))
            {
                count++;
                orders[(int)TroopsGroupId.Artillery] = user.Troops.Factory.GetFirstOrder(TroopsGroupId.Artillery);
            }
            if (user.Troops.Factory.IsOrderEnabled(user, TroopsGroupId.Aerospace))
            {
                count++;
                orders[(int)TroopsGroupId.Aerospace] = user.Troops.Factory.GetFirstOrder(TroopsGroupId.Aerospace);
            }

            // Picks the order the bar and timer follow, out of up to four first orders.
            _nearestOrder = user.Troops.Factory.GetOrderWithMinimalTotalTimeLeft(orders);
            
            var inTraining = orders.Count(o => o != null);
            // The badge counts groups with an order over enabled groups. For example, three
            // enabled groups with two orders gives "2/3".
            TrainingBadge.Set(String.Format("{0}/{1}", inTraining, count));
        }

        /// <summary>
        /// Design-time values for the layout preview. The badge is left empty here.
        /// </summary>
        protected override void RefreshFake()
        {
            TrainingBadge.Set(String.Empty);
            TrainingProgress.Set(0);
            Time.Set("12м. 33с.");
            InProgress.Set(true);
        }

        #endregion
    }
}
