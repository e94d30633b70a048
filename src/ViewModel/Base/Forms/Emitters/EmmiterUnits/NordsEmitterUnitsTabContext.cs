/*
 * Builds the unit-slot list shown on an emitter tab for a tower location. After the tab is
 * enabled, the first Refresh only reloads locations and returns; later Refreshes rebuild the list.
 * The list starts with one general entry, which is either a warning item for users with one of
 * three low alliance ranks or a summary of all units in the emitter. Slots that
 * CheckIfIsFreeUnitSlot rejects come next, followed by the free slots ordered as the user's own,
 * then other users', then unoccupied ones. Each occupied slot shows the location's units owned by
 * that slot's user.
 */
namespace Assets.ViewModel.Base.Forms.Emitters.EmmiterUnits
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Assets.Model.Base;
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Base.Gameplay.Locations;
	using Assets.Model.Base.Gameplay.Locations.Towers;
	using Assets.Model.Base.Gameplay.Troops;
	using Assets.Model.Base.Gameplay.Units;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Base.Common.Misc;
	using Assets.ViewModel.Base.Controls;
	using Assets.ViewModel.Base.Forms.CommandCenter.TroopsInSector;
	using Assets.ViewModel.Base.Forms.TowerTroopsPermissionsForm;

	public class NordsEmitterUnitsTabContext : EmitterUnitsTabContext
	{
		/// <summary>
		/// Set on enable and cleared by the first Refresh, which then does only the location
		/// reload.
		/// </summary>
		private bool _isDirty;

		public readonly Collection<EmitterUnitsSlotItem> UnitsSlotsList = new Collection<EmitterUnitsSlotItem>();
		public readonly BoolProperty HasLowRank = new BoolProperty();
		public readonly BoolProperty RememberScrollPosition = new BoolProperty();

		protected override void OnEnabled()
		{
			base.OnEnabled();
			this._isDirty = true;
			this.IsFirstResresh = true;
			this.RememberScrollPosition.Set(true);
		}

		protected override void Refresh(UserReadContext user)
		{
			if (this.LocationRef.IsNull)
			{
				return;
			}

			if (this._isDirty)
			{
				this._isDirty = false;
				// The shown tower is loaded; the id of the tower shown before is kept for the scroll
				// check below.
				var shownLocationId = this.LocationId;
				// LoadLocations runs while LocationId holds the negated tower id, and the previous
				// value is restored right after.
				this.LocationId = -this.LocationRef.Get(user).Id;
				this.LoadLocations();
				this.LocationId = shownLocationId;
				return;
			}

			var location = this.LocationRef.Get(user);
			var towerData = location.GameData.TowerData;

			// Without tower data or unit slots the list keeps whatever it last showed.
			if (towerData == null || towerData.UnitSlots == null)
			{
				return;
			}

			// The stored id may be negated, so Math.Abs compares magnitudes: a stored -42 keeps
			// the scroll position for tower 42.
			this.RememberScrollPosition.Set(location.Id == Math.Abs(this.LocationId));

			base.Refresh(user);

			this.HasLowRank.Set(user.Alliance.HasLowRang);

			IEnumerable<EmitterUnitsSlotItem> generalCategory;

			if (user.Alliance.HasOneOfThreeLowRangs)
			{
				generalCategory = NordsEmitterUnitsTabContext.CreateNordsEmptyTroopInSectorItems(user, TroopsFilterCategories.AllyUnitInEmitter, location);
			}
			else
			{
				generalCategory = NordsEmitterUnitsTabContext.GetGeneralCategory(user, location);
			}

			var standartSlots = this.GetUnitSlotsList(user, towerData.UnitSlots, true, location);
			var freeSlots = this.GetUnitSlotsList(user, towerData.UnitSlots, false, location);

			// Order matters for display: the general entry, then the slots CheckIfIsFreeUnitSlot
			// rejects, then the sorted free slots.
			this.UnitsSlotsList.Set(generalCategory.Concat(standartSlots).Concat(freeSlots));
		}

		private static IEnumerable<EmitterUnitsSlotItem> CreateNordsEmptyTroopInSectorItems(UserReadContext user, TroopsFilterCategories filter, Location location)
		{
			var item = ContextUtils.Make<EmitterUnitsSlotItem, TroopInSectorItemContext.Params>(user, new TroopInSectorItemContext.Params
			{
				Filter = filter,
				IsLastInList = true,
				ItemUsageType = TroopInSectorItemContext.UsageType.WarningMessage,
				Location = location
			});

			// The single item is wrapped in a sequence so Refresh can concatenate it like the
			// other groups.
			return Enumerable.Repeat(item, 1);
		}

		private static IEnumerable<EmitterUnitsSlotItem> GetGeneralCategory(UserReadContext user, Location location)
		{
			var generalCategory = new EmitterUnitsSlotItem();
			var parameters = new TroopInSectorItemContext.Params
			{
				Location = location,
				TargetId = -location.Id,
				IsFirstInList = true,
				IsLastInList = true,
				Filter = TroopsFilterCategories.AllUnitsInEmitter
			};

			generalCategory.Set(user, parameters);
			// The general entry lists every unit in the location, shown as foreign units.
			generalCategory.TroopsParameters.Set(user, location.GameData.WorldData.Units, TroopsFilterCategories.AllUnitsInEmitter, TroopsOwnerType.Foreigh);

			return Enumerable.Repeat(generalCategory, 1);
		}

		/// <summary>
		/// Keeps only free slots and orders them as the current user's, then other users', then
		/// unoccupied ones. Where preserves the original order inside each group.
		/// </summary>
		private static IEnumerable<TowerUnitSlot> SortPayFreeTowerSlots(IEnumerable<TowerUnitSlot> unitSlots)
		{
			var towerSlots = unitSlots.Where(s => UnitHelper.CheckIfIsFreeUnitSlot(s.SlotId)).ToList();
			var othersTowerUnitSlots = towerSlots.Where(s => s.UserId.HasValue && s.UserId.Value != AppModel.UserId);
			var myTowerUnitSlots = towerSlots.Where(s => s.UserId.HasValue && s.UserId.Value == AppModel.UserId);
			var freeTowerUnitSlots = towerSlots.Where(s => !s.UserId.HasValue);

			return myTowerUnitSlots.Concat(othersTowerUnitSlots).Concat(freeTowerUnitSlots);
		}

		private IEnumerable<EmitterUnitsSlotItem> GetUnitSlotsList(UserReadContext user, IEnumerable<TowerUnitSlot> unitSlots, bool isPayFree, Location location)
		{
			// When isPayFree is true, the slots CheckIfIsFreeUnitSlot rejects are kept in their
			// original order; when false, the free slots come back sorted by
			// SortPayFreeTowerSlots.
			var towerSlots = isPayFree ? unitSlots.Where(s => !UnitHelper.CheckIfIsFreeUnitSlot(s.SlotId)) : NordsEmitterUnitsTabContext.SortPayFreeTowerSlots(unitSlots);

			foreach (var unitSlot in towerSlots)
			{
				var item = new EmitterUnitsSlotItem();

				var parameters = new TroopInSectorItemContext.Params
				{
					Location = location,
					AllianceId = unitSlot.AllianceId,
					TargetId = unitSlot.UserId ?? -this.LocationRef.Current.Id,
					UnitsSlot = unitSlot,
					Filter = TroopsFilterCategories.AllyUnitInEmitter
				};

				item.Set(user, parameters);

				IEnumerable<Unit> units = null;

				// Unoccupied slots get no troop parameters.
				if (unitSlot.UserId.HasValue)
				{
					var isSlotBelongsToCurrentUser = unitSlot.UserId.Value == AppModel.UserId;
					// Units are matched to the slot's owner and shown as own or foreign depending
					// on whether that owner is the current user.
					units = location.GameData.WorldData.Units.Where(u => u.OwnerUserId == unitSlot.UserId.Value);

					if (isSlotBelongsToCurrentUser)
					{
						item.TroopsParameters.Set(user, units, TroopsFilterCategories.AllyUnitInEmitter, TroopsOwnerType.Own);
					}
					else
					{
						item.TroopsParameters.Set(user, units, TroopsFilterCategories.AllyUnitInEmitter, TroopsOwnerType.Foreigh);
					}
				}

				// As an iterator, each item is only built when UnitsSlotsList.Set enumerates the
				// sequence.
				yield return item;
			}
		}

		public void OnOpenReturnBackFromSlotRights()
		{
			// Opens the troop-permissions form for the tab's alliance.
			AppViewModel.Forms.Open(FormType.TowerTroopsPermissionsForm, new TowerTroopsPermissionsContext.State
			{
				AllianceId = this.AllianceId
			});
		}
	}
}
