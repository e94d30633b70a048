/*
 * Builds the troop item list shown for a location in the emitter garrison tab when slots have no
 * limits. Refresh reads the referenced location and asks CreateAllyUnitsContexts for the player's
 * own and shared ally unit items. Unless the alliance has a low rank, it puts UnitHelper's general
 * category in front of them, then publishes the result to UnitsList. CreateAllyUnitsContexts uses
 * IsLowRang and which unit lists are empty to decide whether placeholder empty items replace the
 * real unit items or follow them.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.CommandCenter.TroopsInSector;

namespace Assets.ViewModel.Base.Forms.Emitters.EmmiterUnits
{
    public class EmitterGarrisonNoLimitsContext : EmitterUnitsTabContext
    {
        #region Data

        /// <summary>
        /// Items bound by the view; the whole collection is replaced on each Refresh that finds a
        /// location.
        /// </summary>
        public readonly Collection<TroopInSectorItemContext> UnitsList = new Collection<TroopInSectorItemContext>();

        #endregion

        #region Init&Free

        #endregion

        #region Base Operations
        #endregion

        #region Update logic

        protected override void Refresh(UserReadContext user)
        {
            base.Refresh(user);

            // With no location referenced, UnitsList keeps whatever it held before.
            if (LocationRef.IsNull)
                return;

            var loc = LocationRef.Get(user);

            var unitsContexts = CreateAllyUnitsContexts(user, loc);

            var generalCategory = UnitHelper.GetEmitterGeneralTroopsCategories(user, loc, IsLowRang);

            var playerCategories = user.Alliance.HasLowRang
                ? unitsContexts
                : generalCategory.Concat(unitsContexts);

            var list = playerCategories.ToList();

            // When a warning item is present, empty-unit placeholders are dropped so the warning
            // does not appear next to them.
            var mine = list.FirstOrDefault(context => (int) context.UsageTypeId == (int) TroopInSectorItemContext.UsageType.WarningMessage);

            UnitsList.Set(mine != null
                ? list.Where(context => !((int) context.UsageTypeId == (int) TroopInSectorItemContext.UsageType.EmptyUnitInfo))
                : list);
        }

        IEnumerable<TroopInSectorItemContext> CreateAllyUnitsContexts(UserReadContext user, Location location)
        {
            var playerUnitsContexts = new List<TroopInSectorItemContext>();

            // !!! player units have to be ordered - put yours units first
            var yoursAllyUnits = UnitHelper.GetYoursAllyUnits(location);
            var allyUnits = UnitHelper.GetAllyUnits(location);
            var existsAllyUnits = allyUnits.Count != 0;
            var existsYoursAllyUnits = yoursAllyUnits.Count > 0;
            // A placeholder is needed when the player has no own units and either the rank is low
            // (shared units are never listed then) or there are no shared units. E.g. not low
            // rank, no own units and no shared units: one empty item is returned on its own.
            var emptyNeedToBeShow = !existsYoursAllyUnits && (IsLowRang || !existsAllyUnits);

            #region Create player units views

            if (existsYoursAllyUnits)
                playerUnitsContexts.AddRange(UnitHelper.CreateAllyUnitsList(user, yoursAllyUnits, TroopsFilterCategories.AllyUnitInEmitter,
                    () => LoadLocations(), true, !existsAllyUnits));

            if (emptyNeedToBeShow)
            {
                playerUnitsContexts.Add(UnitHelper.CreateEmptyTroopInSectorItem(user, true, TroopsFilterCategories.AllyUnitInEmitter));
                if (!IsLowRang) return playerUnitsContexts;
            }

            if(IsLowRang)
            {
                // Low rank ends here, after the own units or the first placeholder, with a second
                // placeholder built with false; shared units are never added on this path.
                playerUnitsContexts.Add(UnitHelper.CreateEmptyTroopInSectorItem(user, false, TroopsFilterCategories.AllyUnitInEmitter));
                return playerUnitsContexts;
            }

            // add shared units
            playerUnitsContexts.AddRange(UnitHelper.CreateAllyUnitsList(user, allyUnits, TroopsFilterCategories.AllyUnitInEmitter, () => LoadLocations(), !existsYoursAllyUnits, true));

            // Only the first item carries the parameters for own and shared units together; Union
            // drops units that appear in both lists.
            if (playerUnitsContexts.Count > 0)
                playerUnitsContexts[0].TroopsParameters.Set(user, yoursAllyUnits.Union(allyUnits), TroopsFilterCategories.AllyUnitInEmitter, TroopsOwnerType.Foreigh);

            #endregion

            return playerUnitsContexts;
        }

        #endregion
    }
}
