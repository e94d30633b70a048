/*
 * Drives a form that lists every VIP level from static data and shows the user's current level,
 * points and remaining active-status time. Initialize stops early when the VIP feature is off or
 * the user has no VIP data; otherwise it sets the title and calls FillData, which Refresh also
 * calls. FillData copies the user's level and points into fields and then rebuilds the level items
 * from them. Each item gets RefreshVipStatusLevelList as its click callback, so opening one item's
 * bonuses closes the others and scrolls to it. RefreshOnNormalized counts down to the status end
 * time and stops its ticker once that time has passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.BlackMarket.VIPItems;
using Assets.Model.Base.Gameplay;

namespace Assets.ViewModel.Base.Forms.VipStatus
{
    public class VipStatusExplanationContext : FormContext<VipStatusExplanationContext.State>
    {

        /// <summary>
        /// One item per entry in the static VIP level list, rebuilt on every FillData.
        /// </summary>
        public readonly Collection<VipStatusLevelItemContext> VipStatusLevels = new Collection<VipStatusLevelItemContext>();

        public readonly BoolProperty VipMaxLevel = new BoolProperty();

        public readonly BoolProperty MinLevel = new BoolProperty();

        public readonly BoolProperty VipStatusActive = new BoolProperty();

        public readonly StringProperty StatusActivationTime = new StringProperty();

        /// <summary>
        /// Set to -1 when the form is disabled, and to the current level on a fill while bonuses
        /// are open or to the clicked level from an item callback.
        /// </summary>
        public readonly IntProperty ScrollToIndex = new IntProperty();

        /// <summary>
        /// Holds -1 until FillData copies the user's level.
        /// </summary>
        private int _currentLevel=-1;

        private int _points;

        public VipStatusExplanationContext() : base() { }

        protected override void Initialize(Assets.Model.Base.Gameplay.UserReadContext user)
        {
            if (!AppModel.Settings.Features.VipEnabled || !user.Vip.HasData) { return; }

            this.TitleText.SetLocalizedValue("forms-vipStatusExplanation-headerTitle");
            this.FillData(user);
        }

        protected override void Refresh(Assets.Model.Base.Gameplay.UserReadContext user)
        {
            this.FillData(user);

            // The current level's bonuses are expanded only when the form state asks for it and
            // there are items to expand.
            if (this.VipStatusLevels == null || this.VipStatusLevels.Count == 0 || !this.CurrentState.BonusesOpen)
            {
                return;
            }

            // FillData has just rebuilt the items with bonuses collapsed, so this re-opens only
            // the item whose level matches the stored current level.
            foreach (var item in this.VipStatusLevels.Where(item => (int)item.Level == this._currentLevel))
            {
                item.ShowBonuses.Set(true);
            }
        }

        protected override void RefreshOnNormalized(Assets.Model.Base.Gameplay.UserReadContext user)
        {
            // Remaining time is the status end time minus the server's current UTC time.
            var timeDiff = user.Vip.ActiveState.EndTime - AppModel.ServerTime.UtcNow;
            // At zero or negative time left, the status is marked inactive and the ticker is
            // stopped, so no negative duration is ever formatted.
            if (timeDiff.TotalMilliseconds <= 0)
            {
                this.VipStatusActive.Set(false);
                this.Subscriber.DisableOnNormalized();
                return;
            }
            string dateString = FormatHelper.GetDateTimeString(timeDiff, DateFormatModes.ThreeValues, false, false,
                            true, false);
            this.StatusActivationTime.Set(dateString);
        }

        protected override void OnDisabled()
        {
            // Clears the scroll target so that reopening the form does not scroll to an old level.
            this.ScrollToIndex.Set(-1);
        }

        private void FillData(UserReadContext user)
        {
            // Reads the current active state, so the ticker is restarted only if the status is
            // active now.
            if (user.Vip.ActiveState != null)
            {
                Subscriber.EnableOnNormalized();
            }

            user.Vip.VipLevelChanged.Subscribe(this.OnVipLevelChagedHandler);
            this._currentLevel = user.Vip.VipLevel;
            this._points = user.Vip.VipPoints;
            // The level items are built after _currentLevel and _points are updated, so on each
            // fill they receive the values of this fill.
            VipStatusLevels.Set(GetVipLevelItemList());
            this.MinLevel.Set(_currentLevel == 0);
            // True when the level is at or past the last index of the level list; with 5 levels,
            // levels 4 and above count as the maximum.
            this.VipMaxLevel.Set(_currentLevel >=
                                StaticData.Current.VipData.VipLevels.Count-1);
            this.VipStatusActive.Set(user.Vip.ActiveState != null);

            if (this.CurrentState.BonusesOpen)
            {
                this.ScrollToIndex.Set(this._currentLevel);
            }
        }

        /// <summary>
        /// Recomputes the flag from the stored _currentLevel, not from the user argument, so the
        /// result changes only after a later FillData updates that field.
        /// </summary>
        private void OnVipLevelChagedHandler(UserReadContext user)
        {
            this.VipMaxLevel.Set(_currentLevel >=
                                StaticData.Current.VipData.VipLevels.Count-1);
        }

        /// <summary>
        /// Lazily yields one Params per static level, each carrying the level and points of the
        /// current fill, collapsed bonuses and the shared click callback.
        /// </summary>
        private IEnumerable<VipStatusLevelItemContext.Params> GetVipLevelItemList()
        {
            List<VipLevelInfo> levels = StaticData.Current.VipData.VipLevels;
            foreach (var item in levels)
            {
                VipStatusLevelItemContext.Params param;
                param.LevleInfo = item;
                param.CurrentLevel = this._currentLevel;
                param.Points = this._points;
                param.ShowBonuses = false;
                param.CallbackHandler = this.RefreshVipStatusLevelList;
                yield return param;
            }
        }

        /// <summary>
        /// An item calls this after toggling its own bonuses; every other item whose bonuses are
        /// shown is collapsed, so the clicked level is the only one left open, and the view scrolls
        /// to it.
        /// </summary>
        private void RefreshVipStatusLevelList(int level)
        {
            foreach (var item in
                this.VipStatusLevels.Where(item => (int)item.Level != level && item.ShowBonuses.Value))
            {
                item.ShowBonuses.Set(false);
            }

            this.ScrollToIndex.Set(level);
        }

        public void GetPointsHandler()
        {
            using (var user = AppModel.ReadUser())
            {
                VipItemsHelper.OpenBlackMarket(user.BlackMarket.BoughtVipPointsExist());
            }
        }

        public void ActivateStatusHandler()
        {
            VipItemsHelper.ActivateStatusHandler((bool)this.VipStatusActive);
        }

        /// <summary>
        /// Form state; with BonusesOpen set, each fill scrolls to the current level and each
        /// refresh expands that level's bonuses.
        /// </summary>
        public class State
        {
            public bool BonusesOpen = false;
        }
    }
}
