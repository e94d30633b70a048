/*
 * Drives the troops info control. Both Set overloads only store their input and call MarkAsDirty,
 * leaving the work to Refresh. Refresh rebuilds the header, computes the filtered troop dictionary
 * and its total, then feeds the same dictionary to the troops list and the parameters panel.
 * Subscribe enables unit and troop change events on the user context. LoadLocations is handed to
 * the header as a callback; it runs a radar locations command, toggling IsLoading and marking the
 * context dirty on success.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.Model.Base.Gameplay.Map.Commands;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Forms.TroopsInfo.TroopsClassification
{
    public class TroopsInfoControlContext : RefreshableContext, ISettableContext<TroopsInfoControlContext.Data>
    {
        /*** Public Fields ***/
        public readonly BoolProperty                 IsLoading          = new BoolProperty();
        public readonly TroopsContext                Troops             = new TroopsContext();
        public readonly TroopsInfoHeaderContext      Header             = new TroopsInfoHeaderContext();
        public readonly TroopsInfoParametersContext  TroopsParameters   = new TroopsInfoParametersContext();

        /// <summary>
        /// Recomputed from the filtered troops on each Refresh.
        /// </summary>
        public int      TotalTroopsAmount       { get; private set; }
        public Dictionary<int, long>    FilteredTroops        { get; private set; }

        /*** Private Fields ***/
        private TroopsFilterHelper.Filter _filter;
        /// <summary>
        /// Refresh reads the settings, order and usage type from here, so Data must be supplied
        /// before the filter-only overload is meaningful.
        /// </summary>
        private Data _data;

        /*** Public Methods ***/
        public void Set(Data data)
        {
            _data = data;
            _filter = data.Filter;
            MarkAsDirty();
        }

        public void Set(TroopsFilterHelper.Filter filter)
        {
            // Only the filter changes; the last stored Data is kept.
            _filter = filter;
            MarkAsDirty();
        }

        public struct Data
        {
            public TroopsFilterHelper.FilterSettings    FilterSettings;
            public TroopsFilterHelper.Filter            Filter;
            public TroopsUsageType                      TroopsUsageType;
            public TroopsOrderId                        OrderId;
        }

        /*** Private Methods ***/
        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Units.OnUnitAdded);
            Subscriber.Enable(user.Units.OnUnitRemoved);
            Subscriber.Enable(user.Units.OnUnitStateChanged);
            Subscriber.Enable(user.Troops.OnTroopsChanged);
        }

        /*** Private Methods ***/
        protected override void Refresh(UserReadContext user)
        {
            // The header always uses the AllUnitsInEmitter category, whatever filter is active.
            Header.Set(user, new TroopsInfoHeaderContext.Params
                {
                    TroopsData = _data.FilterSettings,
                    OrderId = _data.OrderId,
                    LoadLocations = LoadLocations,
                    FilterCategory = TroopsFilterCategories.AllUnitsInEmitter,
                });
            // Computed first because the total, the owner type and both child contexts all work
            // from this one dictionary.
            FilteredTroops = TroopsFilterHelper.GetFilteredTroops(user, _filter.CategoryFilter, _data.FilterSettings);
            TotalTroopsAmount = user.Troops.GetTroopsAmount(FilteredTroops);
            var troopsOwnerType = UnitHelper.GetTroopsOwnerType(_filter.CategoryFilter, _data.FilterSettings.OwnerId);

            // The list and the parameters panel get the same filtered troops and owner type, so
            // they stay consistent.
            Troops.Set(user, FilteredTroops, _filter, troopsOwnerType,null, _data.TroopsUsageType);
            TroopsParameters.Set(user, FilteredTroops, _filter.CategoryFilter, troopsOwnerType);
        }

        protected void LoadLocations()
        {
            var cmd = new GetRadarLocationsCmd();
            // IsLoading is set at the start and cleared when the command finishes. Only a
            // successful result marks the context dirty to reload.
            cmd.IfStarting(
                cmd1 => { IsLoading.Set(true); })
                .IfOk(cmd1 => { MarkAsDirty(); })
                .IfFinished(cmd1 =>
                {
                    IsLoading.Set(false);
                }).Execute();
        }
    }
}
