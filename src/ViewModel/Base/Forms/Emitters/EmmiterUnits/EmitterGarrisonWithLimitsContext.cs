/*
 * Builds the slot-based garrison list for a tower location in the emitter tab. After each enable,
 * the first Refresh only calls LoadLocations for the shown tower and returns. Later refreshes read
 * the tower's unit slots and publish a single list to UnitsSlotsList. That list starts with either
 * one warning item or one general-info item, chosen by the alliance's rank. Items for free slots
 * follow (own, then foreign, then unoccupied), then items for the remaining slots, each given the
 * world units whose owner matches the slot's user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Towers;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.CommandCenter.TroopsInSector;
using Assets.ViewModel.Base.Forms.TowerTroopsPermissionsForm;

namespace Assets.ViewModel.Base.Forms.Emitters.EmmiterUnits
{
    public class EmitterGarrisonWithLimitsContext : EmitterUnitsTabContext
    {
        #region Data

        public readonly Collection<EmitterUnitsSlotItem> UnitsSlotsList = new Collection<EmitterUnitsSlotItem>();

        /// <summary>
        /// Set on enable so that the next Refresh loads locations instead of building the list.
        /// </summary>
        bool _isDirty;
        public readonly BoolProperty HasLowRank = new BoolProperty();
        /// <summary>
        /// True when the location now shown is the one whose id was saved in LocationId, so the
        /// view can keep its scroll offset.
        /// </summary>
        public readonly BoolProperty RememberScrollPosition = new BoolProperty();

        #endregion

        #region Init&Free

        protected override void OnEnabled()
        {
            base.OnEnabled();
            _isDirty = true;
            IsFirstResresh = true;
            RememberScrollPosition.Set(true);
        }
        #endregion

        #region Base Operations
        #endregion

        #region Update logic

        protected override void Refresh(UserReadContext user)
        {
           
            if (LocationRef.IsNull)
                return;

            if(_isDirty)
            {
                _isDirty = false;
                // The shown tower is loaded; the id of the tower shown before is kept for the
                // scroll check below.
                var shownLocationId = LocationId;
                // LocationId holds the negated tower id only while LoadLocations runs, then gets
                // its previous value back.
                LocationId = -LocationRef.Get(user).Id;
                LoadLocations();
                LocationId = shownLocationId;
                return;
            }

            var loc = LocationRef.Get(user);
            var td = loc.GameData.TowerData;
            if (td == null || td.UnitSlots == null)
                return;

            // E.g. LocationId -42 with a location whose id is 42 gives true; any other location
            // gives false.
            RememberScrollPosition.Set(loc.Id == Math.Abs(LocationId));

            // Called only after the location and slot data checks pass, unlike the early exits
            // above.
            base.Refresh(user);
            HasLowRank.Set(user.Alliance.HasLowRang);

            var bottomTail = user.Alliance.HasOneOfThreeLowRangs
                ? CreateNordsEmptyTroopInSectorItems(user, TroopsFilterCategories.AllyUnitInEmitter, loc)
                : GetGeneralCategory(user, loc);

            var slotsList = GetUnitSlotsList(user, td.UnitSlots, true, loc);

            var noPayList = GetUnitSlotsList(user, td.UnitSlots, false, loc);

            // The warning or general item always comes first, then the free slots, then the other
            // slots.
            UnitsSlotsList.Set(bottomTail.Concat(slotsList).Concat(noPayList));
        }

        static IEnumerable<EmitterUnitsSlotItem> CreateNordsEmptyTroopInSectorItems(UserReadContext user, TroopsFilterCategories filter, Location location)
        {
            var settings = new TroopInSectorItemContext.Params
            {
                Filter = filter,
                IsLastInList = true,
                ItemUsageType = TroopInSectorItemContext.UsageType.WarningMessage,
                Location = location
            };

            // A single warning item marked last in the list, built from the parameters and not
            // from slot data.
            var bottomWarningContext = ContextUtils.Make<EmitterUnitsSlotItem, TroopInSectorItemContext.Params>(user, settings);
            return Enumerable.Repeat(bottomWarningContext, 1);
        }
        
        static IEnumerable<EmitterUnitsSlotItem> GetGeneralCategory(UserReadContext user, Location location)
        {
            var item = new EmitterUnitsSlotItem();
            var settings = new TroopInSectorItemContext.Params
            {
                Location = location,
                TargetId = -location.Id,
                IsFirstInList = true,
                IsLastInList = true,
                ItemUsageType = TroopInSectorItemContext.UsageType.GeneralInfo,
                Filter = TroopsFilterCategories.AllUnitsInEmitter
            };
            item.Set(user, settings);
            // The general item carries every unit in the location's world data, not just allied
            // ones, under the all-units filter.
            item.TroopsParameters.Set(
                user, 
                location.GameData.WorldData.Units, 
                TroopsFilterCategories.AllUnitsInEmitter,
                TroopsOwnerType.Foreigh);
            return Enumerable.Repeat(item, 1);
        }

        static IEnumerable<TowerUnitSlot> SortPayFreeTowerSlots(IEnumerable<TowerUnitSlot> unitSlots)
        {
            // Where keeps source order, so slots stay in their original order within each group.
            // E.g. slots A (another user), B (unoccupied) and C (current user) come out as C, A,
            // B.
            var slots = unitSlots.Where(s => UnitHelper.CheckIfIsFreeUnitSlot(s.SlotId)).ToList();
            IEnumerable<TowerUnitSlot> foreignSlots = slots.Where(s => s.UserId.HasValue && s.UserId.Value != AppModel.UserId);
            IEnumerable<TowerUnitSlot> mySlots = slots.Where(s => s.UserId.HasValue && s.UserId.Value == AppModel.UserId);
            IEnumerable<TowerUnitSlot> emptySlots = slots.Where(s => !s.UserId.HasValue);
            return mySlots.Concat(foreignSlots).Concat(emptySlots);
        }

        /// <summary>
        /// This is a lazy iterator, so items are created only when the sequence is enumerated. When
        /// isPayFree is true it takes the free slots as sorted by SortPayFreeTowerSlots; otherwise
        /// it takes the remaining slots in source order.
        /// </summary>
        IEnumerable<EmitterUnitsSlotItem> GetUnitSlotsList(UserReadContext user, IEnumerable<TowerUnitSlot> unitSlots, bool isPayFree, Location location)
        {
            List<TowerUnitSlot> payFreeSlots;

            if(isPayFree)
                payFreeSlots = SortPayFreeTowerSlots(unitSlots).ToList();
            else
                payFreeSlots = unitSlots.Where(s => !UnitHelper.CheckIfIsFreeUnitSlot(s.SlotId)).ToList();

                foreach (var s in payFreeSlots)
                {
                    TowerUnitSlot tusObject = s;

                    var entry = ContextUtils.Make<EmitterUnitsSlotItem, KeyValuePair<Location, TowerUnitSlot>>(user, new KeyValuePair<Location, TowerUnitSlot>(location, tusObject));

                    #region Find slot's units

                    // A slot with no user matches no unit, so its entry gets an empty unit list.
                    var units = UnitHelper.ReplaceGenArmyToGarrisonInEmitter(
                        location.GameData.WorldData.Units.FindAll(u => tusObject.UserId.HasValue && u.OwnerUserId == tusObject.UserId.Value),
                        location.LocationType);

                    #endregion

                    entry.TroopsParameters.Set(user, units, TroopsFilterCategories.AllyUnitInEmitter, TroopsOwnerType.Other);
                    yield return entry;
                }
        } 

        #endregion

        #region Event handling

        #region Slots bunch update

        #endregion

        public void OnOpenReturnBackFromSlotRights()
        {
            // Opens the permissions form for this alliance with IsReturnAttackPermissions set to
            // false.
            AppViewModel.Forms.Open(FormType.TowerTroopsPermissionsForm, new TowerTroopsPermissionsContext.State { AllianceId = AllianceId, IsReturnAttackPermissions = false });
        }

        #endregion
    }
}
