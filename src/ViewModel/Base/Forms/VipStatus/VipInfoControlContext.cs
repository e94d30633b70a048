/*
 * Backs the VIP information tab. It reads the user's VIP data and the static VIP level table, and
 * exposes them as bindable properties: level flags, points, points still needed, the progress
 * value, and one range item per level. Refresh rebuilds everything when the VIP active-state event
 * fires. While a status is active, RefreshOnNormalized counts down its remaining time and turns
 * itself off once the status is gone or has expired. The click handlers hand off to the black
 * market helper or open the explanation form.
 */
namespace Assets.ViewModel.Base.Forms.VipStatus
{
    using Assets.Model.Base;
    using Assets.Model.Base.Common.Localization;
    using Assets.Model.Base.Gameplay;
    using Assets.Model.Base.Gameplay.Static;
    using Assets.Model.Base.Gameplay.Static.Data;
    using Assets.ViewModel.Base.Common.Contextes;
    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.ViewModel.Base.Common.Misc;
    using Assets.ViewModel.Base.Common.Navigation;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class VipInfoControlContext : RefreshableContext
    {
        /// <summary>
        /// Starts at -1 so it holds no valid level until the first Refresh writes the user's level.
        /// </summary>
        public readonly IntProperty VipLevel = new IntProperty(-1);
        public readonly StringProperty NextEnterPoints = new StringProperty();
        public readonly StringProperty DaysInSerie = new StringProperty();
        public readonly BoolProperty VipStatusActive = new BoolProperty();
        public readonly IntProperty VipPoints = new IntProperty();
        public readonly IntProperty NextVipLevelPoints = new IntProperty();
        public readonly StringProperty StatusActivationTime = new StringProperty();
        public readonly DoubleProperty ProgressValue = new DoubleProperty();
        public readonly BoolProperty MaxLevelAchieved = new BoolProperty();
        public readonly BoolProperty MinLevel = new BoolProperty();

        public readonly Collection<VipProgressItemContext> VipRangeList = new Collection<VipProgressItemContext>();

        protected override void Subscribe(UserReadContext user)
        {
            // VipActiveStateChanged re-runs Refresh when a status is activated or ends, so
            // VipStatusActive and the range items stay current.
            Subscriber.Enable(user.Vip.VipActiveStateChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            this.VipLevel.Set(user.Vip.VipLevel);
            this.MinLevel.Set(this.VipLevel == 0);

            var levels = StaticData.Current.VipData.VipLevels;

            // The last entry of the static level table is the top level, so with five levels only
            // level 4 counts as the maximum.
            this.MaxLevelAchieved.Set(this.VipLevel == (levels.Count - 1));
            this.VipPoints.Set(user.Vip.VipPoints);

            // Takes the threshold of the next level, or of the current one at the top level, so
            // the index never passes the end of the table. Example: with PointsToGet of 0, 100 and
            // 300, level 1 reads index 2, giving 300.
            int nextLevelPoints =
                levels[this.MaxLevelAchieved ? this.VipLevel.Value : this.VipLevel.Value + 1].PointsToGet;

            this.NextEnterPoints.SetLocalizedValue(
                "forms-vipStatus-vipInfoTab-NextEnterPointLabel", user.Vip.VipPointsToAddNext);
            this.DaysInSerie.SetLocalizedValue(
                "forms-vipStatus-vipInfoTab-DaysInARowWithDaysLabel", user.Vip.DaysInSerie);
            this.VipStatusActive.Set(user.Vip.ActiveState != null);
            // Continuing the example, 150 points at level 1 gives 300 - 150 = 150 points still
            // needed.
            this.NextVipLevelPoints.Set(nextLevelPoints - this.VipPoints.Value);

            // Only an active status has a countdown, so the normalized refresh is turned on here.
            // RefreshOnNormalized turns it off again itself.
            if (this.VipStatusActive)
            {
                this.Subscriber.EnableOnNormalized();
            }

            // Must run after VipLevel and VipStatusActive are set, because
            // GetProgressItemParamsList reads both. Reversing lists the highest level first.
            this.VipRangeList.Set(GetProgressItemParamsList().Reverse());

            if (this.MaxLevelAchieved)
            {
                this.ProgressValue.Set(1d);
            }
            else
            {
                // Levels whose PointsToGet is zero or less are dropped, so an entry level costing
                // 0 points adds no range boundary. The values are widened to long for
                // GlobalEventsHelper.
                var levelPointsToGetList = levels
                    .Where(vipLevelInfo => vipLevelInfo.PointsToGet > 0)
                    .Select(vipLevelInfo => vipLevelInfo.PointsToGet)
                    .Select(dummy => (long)dummy)
                    .ToList();

                double progressValue = GlobalEventsHelper.GetRangeProgressValue(levelPointsToGetList, this.VipPoints);
                this.ProgressValue.Set(progressValue);
            }
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            // The status may have ended since the last tick. In that case the flag is cleared and
            // the countdown stops, so it does not keep running.
            if (user.Vip.ActiveState == null)
            {
                this.VipStatusActive.Set(false);
                this.Subscriber.DisableOnNormalized();
                return;
            }

            // Remaining time is the end time minus the normalized current time. Once it is zero or
            // negative, the status is treated as inactive.
            var timeLeft = user.Vip.ActiveState.EndTime - user.Normalization.Time;
            if (timeLeft.TotalMilliseconds <= 0)
            {
                this.VipStatusActive.Set(false);
                this.Subscriber.DisableOnNormalized();
                return;
            }

            this.StatusActivationTime.Set(FormatHelper.GetDateTimeString(
                timeLeft,
                DateFormatModes.ThreeValues));
        }

        /// <summary>
        /// Builds one item per static level, with its position in the table as SerialNamber. Levels
        /// at or below the user's level count as achieved, and only the equal level is current.
        /// Every item carries the same Active flag.
        /// </summary>
        private IEnumerable<VipProgressItemContext.Params> GetProgressItemParamsList()
        {
            var levels = StaticData.Current.VipData.VipLevels;

            return levels.Select((value, i) => new VipProgressItemContext.Params
                {
                    RangeValue = value.PointsToGet,
                    AchievedLevel = this.VipLevel >= value.Level,
                    SerialNamber = i,
                    CurrentLevel = this.VipLevel == value.Level,
                    Active = this.VipStatusActive
                }).ToList();
        }

        public void GetPointsHandler()
        {
            // The read context is disposed as soon as the bought-points check returns.
            using (var user = AppModel.ReadUser())
            {
                BlackMarket.VIPItems.VipItemsHelper.OpenBlackMarket(user.BlackMarket.BoughtVipPointsExist());
            }
        }

        public void ActivateStatusHandler()
        {
            BlackMarket.VIPItems.VipItemsHelper.ActivateStatusHandler(this.VipStatusActive.Value);
        }

        public void ExplanationVipStatusCurrentLevelClickHandler()
        {
            // Opens the explanation form with the bonuses section expanded. The handler below
            // opens the same form with it collapsed.
            AppViewModel.Forms.Open(
                FormType.VipStatusExplanationForm,
                new VipStatusExplanationContext.State { BonusesOpen = true});
        }

        public void ExplanationVipStatusClickHandler()
        {
            AppViewModel.Forms.Open(
                FormType.VipStatusExplanationForm,
                new VipStatusExplanationContext.State { BonusesOpen = false });
        }
    }
}
