/*
 * Builds the emitter units list for the Stormfall variant. Refresh combines two sources: general
 * troop categories from UnitHelper and the ally unit items built by CreateAllyUnitsContexts.
 * Low-rank alliances see only the ally items. Everyone else sees the general categories first,
 * then the ally items. The combined list is filtered before it is pushed into UnitsList for the
 * view.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.CommandCenter.TroopsInSector;

namespace Assets.ViewModel.Base.Forms.Emitters.EmmiterUnits
{
    public class StormfallEmitterUnitsTabContext : EmitterUnitsTabContext
    {
        /// <summary>
        /// Bound list that Refresh replaces wholesale on each pass.
        /// </summary>
        public readonly Collection<TroopInSectorItemContext> UnitsList = new Collection<TroopInSectorItemContext>();

        protected override void Refresh(UserReadContext user)
        {
            base.Refresh(user);

            // With no location set, base state is refreshed but UnitsList keeps whatever it last
            // held.
            if (LocationRef.IsNull)
            {
                return;
            }

            var location = LocationRef.Get(user);
            var allyUnits = CreateAllyUnitsContexts(user, location);
            var generalUnits = UnitHelper.GetEmitterGeneralTroopsCategories(user, location, IsLowRang);

            // When the alliance has low rank, general categories are dropped entirely and only
            // ally items are shown.
            var list = user.Alliance.HasLowRang ? allyUnits : generalUnits.Concat(allyUnits);
            var unitsList = list.ToList();
            // If any item is a warning message, every empty-unit placeholder is removed so the two
            // never appear together.
            var maintainUnits = unitsList.FirstOrDefault(context => (int)context.UsageTypeId == (int)TroopInSectorItemContext.UsageType.WarningMessage);
            var filteredUnitsList = maintainUnits == null
                ? unitsList
                : unitsList.Where(context => (int)context.UsageTypeId != (int)TroopInSectorItemContext.UsageType.EmptyUnitInfo);
            UnitsList.Set(filteredUnitsList);

        }

        /// <summary>
        /// Builds ally items in order: the user's own ally units, then placeholders or the full
        /// ally list. On the low-rank path the full ally list is never added. Example with
        /// IsLowRang true and no own units: an empty item built with true, then one built with
        /// false.
        /// </summary>
        private IEnumerable<TroopInSectorItemContext> CreateAllyUnitsContexts(UserReadContext user, Location location)
        {
            var result = new List<TroopInSectorItemContext>();
            var yourAllyUnits = UnitHelper.GetYoursAllyUnits(location);
            var allAllyUnits = UnitHelper.GetAllyUnits(location);
            var hasRetreatingUnits = allAllyUnits.Count != 0;
            var hasYourAllyUnits = yourAllyUnits.Count > 0;
            // Example: IsLowRang false, no own units, 3 ally units gives false here, so the full
            // list is built below with a header.
            var createEmptyAllyItem = !hasYourAllyUnits && (IsLowRang || !hasRetreatingUnits);

            if (hasYourAllyUnits)
            {
                // Own units get the header; they are marked as the general list only when no other
                // ally units exist.
                result.AddRange(UnitHelper.CreateAllyUnitsList(user, yourAllyUnits, TroopsFilterCategories.AllyUnitInEmitter, LoadLocations, needHeader: true, isGeneralList: !hasRetreatingUnits));
            }

            if (createEmptyAllyItem)
            {
                result.Add(UnitHelper.CreateEmptyTroopInSectorItem(user, true, TroopsFilterCategories.AllyUnitInEmitter));

                // Not low rank means there are also no ally units, so there is nothing further to
                // list.
                if (!IsLowRang)
                {
                    return result;
                }
            }

            // Low rank always ends with this second placeholder, whether or not own units were
            // listed.
            if (IsLowRang)
            {
                result.Add(UnitHelper.CreateEmptyTroopInSectorItem(user, false, TroopsFilterCategories.AllyUnitInEmitter));

                return result;
            }

            // The header goes here only when the own-units block above did not already supply one.
            result.AddRange(UnitHelper.CreateAllyUnitsList(user, allAllyUnits, TroopsFilterCategories.AllyUnitInEmitter, LoadLocations,
                needHeader: !hasYourAllyUnits, isGeneralList: true));
            if (result.Count > 0)
            {
                // The first item carries troop parameters for the union of own and all ally units.
                result[0].TroopsParameters.Set(user, yourAllyUnits.Union(allAllyUnits), TroopsFilterCategories.AllyUnitInEmitter, TroopsOwnerType.Foreigh);
            }

            return result;
        }


    }
}
