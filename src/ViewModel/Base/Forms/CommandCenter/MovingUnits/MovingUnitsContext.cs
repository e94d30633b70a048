/*
 * Keeps the command center's list of moving troop and trading units. Refresh builds a new
 * MovingUnitItemContext for each moving unit, troops first and then trading, each group sorted by
 * UnitId. It wires every item's location-load request to LoadLocations. LoadLocations runs
 * GetLocationsCmd and marks the context dirty on success so the list can be built again with the
 * loaded location notes.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Map.Commands;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.CommandCenter.MovingUnits
{
    public class MovingUnitsContext : RefreshableContext
    {
        public readonly Collection<MovingUnitItemContext> MovingUnitsList = new Collection<MovingUnitItemContext>();
        public readonly BoolProperty IsEmpty = new BoolProperty();
        public readonly BoolProperty IsLoading = new BoolProperty();
        protected override void Subscribe(Model.Base.Gameplay.UserReadContext user)
        {
            // Unit add, remove and state-change events are enabled on Subscriber, and the context
            // disables itself when an auto battle report opens.
            Subscriber.Enable(user.Units.OnUnitAdded);
            Subscriber.Enable(user.Units.OnUnitRemoved);
            Subscriber.Enable(user.Units.OnUnitStateChanged);

            AppViewModel.MainScene.Context.AutoBattleReportOpening.OnAutoReportOpen += DisableImpl;
        }

        protected override void OnDisabled()
        {
            // Each link is checked for null before unsubscribing, so disabling does not depend on
            // the scene still existing.
            if (AppViewModel.MainScene != null && AppViewModel.MainScene.Context != null && AppViewModel.MainScene.Context.AutoBattleReportOpening != null)
                AppViewModel.MainScene.Context.AutoBattleReportOpening.OnAutoReportOpen -= DisableImpl;
        }

        protected override void Refresh(Model.Base.Gameplay.UserReadContext user)
        {
            var unitProgresses = new List<MovingUnitItemContext>();

            IEnumerable<Unit> units =
            user.Units.GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.Moving, UnitFilterOwnerId.Any, TroopsOrderId.All).OrderBy(unit => unit.UnitId)
                .Concat(user.Units.GetUnits(UnitFilterTypeId.Trading, UnitFilterStateId.Moving, UnitFilterOwnerId.Any, TroopsOrderId.All).OrderBy(unit => unit.UnitId));

            foreach (var unit in units)
            {
                var movingUnit = new MovingUnitItemContext();
                movingUnit.Set(user, unit);
                movingUnit.AddOLoadLocationsHandler(LoadLocations);
                unitProgresses.Add(movingUnit);
            }

            // Replaces the whole list with the new items; IsEmpty is true only when no moving
            // troop or trading unit was found.
            MovingUnitsList.Set(unitProgresses);
            IsEmpty.Set(MovingUnitsList.Count == 0);
        }
        
        private void LoadLocations()
        {
            // IsLoading is raised when the command starts, and the success callback clears it and
            // calls MarkAsDirty.
            new GetLocationsCmd()
                .IfStarting(c => { IsLoading.Set(true); })
                .IfOk(c =>
                {
                    IsLoading.Set(false);
                    MarkAsDirty();
                })
                .Execute();
            
        }
    }
}
