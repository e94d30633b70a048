/*
 * Unit shop tab that lists the current group's troops and tracks how much training time is left in
 * that group's queue. Initialize reads the group's hour limit once, and Refresh rebuilds the item
 * list. RefreshOnNormalized subtracts the current queue time from the stored limit for display.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.UnitInfo;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.UnitShop;

namespace Assets.ViewModel.Nords.Forms.UnitShop
{
    public class NordsUnitShopTabContext : UnitShopTabContext
    {
        private TimeSpan _trainingTimeLimitation;

        public readonly BoolProperty TrainingIsAvaliable = new BoolProperty();

        public readonly StringProperty AvaliableTrainingTime = new StringProperty();

        public NordsUnitShopTabContext(UnitShopBaseContext.Tab tab)
            : base(tab) { }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.EnableOnNormalized(user);
        }

        protected override void Initialize(UserReadContext user)
        {
            // A missing limit table or group leaves the limit at zero, which turns training off
            // for the tab.
            double timeLimitation = 0;
            if (user.ConstructionData.TroopsQueueHoursLimit != null)
            {
                user.ConstructionData.TroopsQueueHoursLimit.TryGetValue((int)CurrentGroupId, out timeLimitation);
            }

            // Hours may be fractional: 2.5 becomes a span of 2 h 30 min, which is 9000 seconds.
            _trainingTimeLimitation = TimeSpan.FromHours(timeLimitation);

            TrainingIsAvaliable.Set( _trainingTimeLimitation.TotalSeconds > 0);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Rebuilds the collection with NordsUnitShopItemContext items for the troops of the
            // current tab.
            Collection.GetSetter(GetTroopsForCurrentTab(user)).Set<NordsUnitShopItemContext>();
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            var queueTime = user.Troops.Factory.GetGroupQueueTime(user, CurrentGroupId);
            // Shows the limit minus the queued time; a 2-hour limit with 45 minutes queued shows 1
            // h 15 min.
            AvaliableTrainingTime.Set(FormatHelper.GetDateTimeString(_trainingTimeLimitation - queueTime, DateFormatModes.Full, false, false, false, false));
        }
    }
}
