/*
 * Feeds the action-panel tracking slot from the user's moving units. Refresh counts marching enemy
 * troops for the badge and stores the moving unit with the least time left in _nearestUnit.
 * RefreshOnNormalized reads that stored unit on each normalized tick to update the progress bar
 * and the short countdown. Unit additions, removals and state changes are subscribed, so the
 * nearest unit is picked again whenever the set of moving units may change.
 */
using System;
using System.Globalization;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls.ActionPanel.Items;


namespace Assets.ViewModel.Base.Controls.ActionPanel
{
    public class ActionPanelTrackingContext : RefreshableContext
    {
        #region Fields

        public readonly StringProperty TrackingBadge = new StringProperty();
        public readonly FloatProperty TrackingProgress = new FloatProperty();
        public readonly StringProperty Time = new StringProperty();

        public readonly ActionPanelTrackingItemContext FromSectorContext =
            new ActionPanelTrackingItemContext(ActionPanelTrackingItemContext.States.FromSector);

        public readonly ActionPanelTrackingItemContext ToSectorContext =
            new ActionPanelTrackingItemContext(ActionPanelTrackingItemContext.States.ToSector);

        public readonly ActionPanelTrackingItemContext EnemiesContext =
            new ActionPanelTrackingItemContext(ActionPanelTrackingItemContext.States.Enemies);

        public readonly ActionPanelTrackingItemContext SupportersContext =
            new ActionPanelTrackingItemContext(ActionPanelTrackingItemContext.States.Support);

        /// <summary>
        /// Set by Refresh and read by RefreshOnNormalized. It stays null when no moving unit has a
        /// known time left.
        /// </summary>
        private Unit _nearestUnit;

        #endregion

        #region Overrides

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable<Unit>(user.Units.OnUnitAdded);
            Subscriber.Enable<Unit>(user.Units.OnUnitRemoved);
            Subscriber.Enable<Unit>(user.Units.OnUnitStateChanged);

            Subscriber.EnableOnNormalized();
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            // Unit progress is a percentage, scaled to a 0–1 fraction; with no unit or no progress
            // the bar is 0.
            TrackingProgress.Set(_nearestUnit != null && _nearestUnit.Progress.HasValue
                ? _nearestUnit.Progress.Value/100.0f
                : 0);
            Time.Set(_nearestUnit != null && _nearestUnit.LeftTime.HasValue
                ? FormatHelper.GetDateTimeString(_nearestUnit.LeftTime.Value, DateFormatModes.Short)
                : string.Empty);
        }

        protected override void Refresh(UserReadContext user)
        {
            var enemiesMarching = user.Units.GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.Moving,
                UnitFilterOwnerId.Enemy, TroopsOrderId.All);
            // The badge stays empty rather than showing "0" when no enemy troops are marching.
            TrackingBadge.Set(enemiesMarching.Count > 0
                ? enemiesMarching.Count.ToString(CultureInfo.InvariantCulture)
                : string.Empty);

            var units = user.Units.GetUnits(UnitFilterTypeId.Any, UnitFilterStateId.Moving, UnitFilterOwnerId.Any,
                TroopsOrderId.All);
            var nearestTime = new TimeSpan();
            Unit result = null;
            // Linear scan for the smallest LeftTime. Units with no time are skipped, and ties keep
            // the earlier unit because of >=. For example, times of 5m, 2m and 2m select the
            // second unit.
            for (int i = 0; i < units.Count; i++)
            {
                var unit = units[i];
                if (unit == null
                    || !unit.LeftTime.HasValue
                    || (result != null && unit.LeftTime.Value >= nearestTime)) continue;
                nearestTime = unit.LeftTime.Value;
                result = unit;
            }
            _nearestUnit = result;
        }

        protected override void RefreshFake()
        {
            // Design-time values for the layout preview.
            TrackingBadge.Set(23);
            TrackingProgress.Set(0.5f);
            Time.Set("12м. 33с.");
        }

        #endregion
    }
}
