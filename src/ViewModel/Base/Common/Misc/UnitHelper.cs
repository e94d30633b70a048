/*
 * Maps units, tower slots and troop filter categories to the values the troop and emitter screens
 * need: states, order ids, localized titles and list item contexts. Most checks compare a unit's
 * owner or target with AppModel.UserId, so the same unit reads differently for its owner and for
 * others. The list builders create TroopInSectorItemContext items, calling Set with Params first
 * and then filling TroopsParameters with the units that item stands for. Tower slot helpers
 * combine a slot's live state with its StaticData entry to decide how the slot is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Dependencies.Utility;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Locations.Towers;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.CommandCenter.TroopsInSector;
using Location = Assets.Model.Base.Gameplay.Locations.Location;

namespace Assets.ViewModel.Base.Common.Misc
{
	public static class UnitHelper
	{
		/// <summary>
		/// Kept as ints and cast back in GetCommandCenterTroopsCategories; their order is the order
		/// of the items produced, and only the last one is marked IsLastInList.
		/// </summary>
		private static readonly int[] CommandCenterTroopsCategory = new[]
		{
			(int) TroopsFilterCategories.AllFriendly, (int) TroopsFilterCategories.ThisUserInBunker
		};

		/// <summary>
		/// GetUnitState returns the first of these whose matching state object on the unit is
		/// non-null, checked in this order.
		/// </summary>
		public enum UnitState
		{
			StateMovingForward,
			StateMovingBack,
			UnitStateInSector,
			UnitStatePendingArrival,
			UnitStatePendingDepartureBack,
			UnitStateCanceling,
			UnitStateCancelationFailed
		}

		/// <summary>
		/// Filters that make GetTroopsOwnerType report Own whatever owner id is passed.
		/// </summary>
		private static readonly TroopsFilterCategories[] OwnTroopsFilers = new[]
		                                                                   {
			                                                                   TroopsFilterCategories.ThisUserAll,
			                                                                   TroopsFilterCategories.ThisUserInBunker,
			                                                                   TroopsFilterCategories.ThisUserInOtherSector
		                                                                   };

		#region Static Methods

		public static TroopsOwnerType GetTroopsOwnerType(TroopsFilterCategories filter, long? ownerId)
		{
			// Own when the owner id equals the current user or the filter is one of
			// OwnTroopsFilers; a null ownerId with any other filter gives Foreigh.
			return ownerId.HasValue && ownerId.Value == AppModel.UserId && ownerId.HasValue ||
			       OwnTroopsFilers.Contains(filter)
				       ? TroopsOwnerType.Own
				       : TroopsOwnerType.Foreigh;
		}

		public static string GetItemGeneralTitle(TroopsFilterCategories filter)
		{
			var title = string.Empty;
			// Filters not listed leave the title empty, and the empty string is returned without
			// being passed to the localizer.
			switch (filter)
			{
				case TroopsFilterCategories.AllFriendly:
					title = "forms-commandCenter-inSectorFriendlyTroops";
					break;
                case TroopsFilterCategories.ThisUserInBunker:
					title = "forms-commandCenter-inSectorTroopsInBunker";
					break;
				case TroopsFilterCategories.AllUnitsInEmitter:
				case TroopsFilterCategories.AllyUnitInEmitter:
					title = "forms-emitter-unitsTab-allUnitsInEmitter";
					break;
				case TroopsFilterCategories.AllyUnitsAll:
				case TroopsFilterCategories.AllyUnit:
					title = "forms-commandCenter-inSectorTroopsAllyUnitsTilte";
					break;
			}
			return title != String.Empty ? Localizer.Instance.Localize(title) : title;
		}

		public static UnitState GetUnitState(Unit unit)
		{
			if (unit.StateMovingForward != null)
				return UnitState.StateMovingForward;
			if (unit.StateMovingBack != null)
				return UnitState.StateMovingBack;
			if (unit.StateInTargetSector != null)
				return UnitState.UnitStateInSector;
			if (unit.StatePendingArrival != null)
				return UnitState.UnitStatePendingArrival;
			if (unit.StatePendingDepartureBack != null)
				return UnitState.UnitStatePendingDepartureBack;
			if (unit.StateCanceling != null)
				return UnitState.UnitStateCanceling;
			// If no state object is set at all, this falls back to UnitStateCanceling.
			return unit.StateCancelationFailed != null ? UnitState.UnitStateCancelationFailed : UnitState.UnitStateCanceling;
		}

		public static string GetMovingUnitPendingStateTitle(Unit unit)
		{
			if (unit.StatePendingArrival != null)
				return "forms-commandCenter-movingUnits-pendingArrival";
			// Returns a raw localization key, not localized text; pending arrival wins when both
			// states are set, and the empty string means neither is set.
			return unit.StatePendingDepartureBack != null ? "forms-commandCenter-movingUnits-pendingDepartureBack" : String.Empty;
		}

		public static UnitOrderId GetUnitOrderIdIndex(Unit unit)
		{
			// Trading payload is checked first, so a trading unit is Traiding even while moving
			// back.
			if (unit.TradingPayload != null)
			{
				return UnitOrderId.Traiding;
			}
			else if (unit.StateMovingBack != null)
			{
				// A returning unit with no target user (0) is reported as Bunker, otherwise as
				// Return.
				return unit.TargetUserId != 0 ? UnitOrderId.Return : UnitOrderId.Bunker;
			}
			else if (unit.TroopsPayload != null)
			{
				return GetOrderIdIndex(unit.TroopsPayload.Order);
			}
			else if (unit.TradingPayload != null)
			{
				return UnitOrderId.Traiding;
			}
			// Reached when a unit has no trading payload, no moving-back state and no troops
			// payload.
			throw new Exception("MovingUnit: OrderId wasn't defined");
		}

		public static string GetHeaderText(TroopsFilterCategories filter)
		{
			// Any filter other than the two emitter filters gets the ally units title.
			var titleId = filter == TroopsFilterCategories.AllUnitsInEmitter
				              ? "forms-emitter-unitsTab-allUnits"
				              : (filter == TroopsFilterCategories.AllyUnitInEmitter)
					                ? "forms-emitter-unitsTab-reinforcementUnit"
					                : "forms-commandCenter-inSectorTroopsAllyUnitsTilte";
			return Localizer.Instance.Localize(titleId);
		}

		public static TroopsOrderId GetTroopsOrderIdByFilter(TroopsFilterCategories filter)
		{
			switch (filter)
			{
				case TroopsFilterCategories.AllyUnitsAll:
				case TroopsFilterCategories.AllyUnit:
				case TroopsFilterCategories.ThisUserInOtherSector:
				case TroopsFilterCategories.AllUnitsInEmitter:
				case TroopsFilterCategories.AllyUnitInEmitter:
					return TroopsOrderId.Reinforcement;
				case TroopsFilterCategories.ThisUserInBunker:
					return TroopsOrderId.Bunker;
			}
			// Filters not listed, such as AllFriendly, select every order.
			return TroopsOrderId.All;
		}

		public static String GetUnitEmptyText(TroopsFilterCategories filter, bool isFirstInList)
		{
			// Only AllyUnitInEmitter depends on isFirstInList; every other filter gets the same
			// empty-list key.
			return Localizer.Instance.Localize(filter != TroopsFilterCategories.AllyUnitInEmitter
				       ? "forms-commandCenter-tabTroopsInSector-emptyAllyUnitsList"
				       : (isFirstInList ? "forms-emitter-unitsTab-noAllyUnits" : "forms-emitter-unitsTab-newAllianceMemberMessage"));
		}

		public static String GetUnitOwnerText(Int64 userId)
		{
			var key = userId == AppModel.UserId ? "forms-troopsInfo-yoursUnit" : "forms-troopsInfo-alienUnit";
			// The localized word is wrapped in parentheses, so the result has the form "(text)".
			return string.Format("({0})", Localizer.Instance.Localize(key));
		}

		public static UnitOrderId GetOrderIdIndex(TroopsOrderId orderId)
		{
			switch (orderId)
			{
				case TroopsOrderId.Robbery:
					return UnitOrderId.Robbery;
				case TroopsOrderId.Occupation:
					return UnitOrderId.Occupation;
				case TroopsOrderId.Reinforcement:
					return UnitOrderId.Reinforcement;
				case TroopsOrderId.Intelligence:
					return UnitOrderId.Intelligence;
				case TroopsOrderId.Return:
					return UnitOrderId.Return;
				case TroopsOrderId.Bunker:
					return UnitOrderId.Bunker;
			}
			// Orders with no counterpart, such as All, map to None.
			return UnitOrderId.None;
		}

		public static Boolean GetUnitDirectionType(Unit unit)
		{
			// True only for a unit not moving back whose target is another user, not 0 and not the
			// current user.
			return unit.StateMovingBack == null && unit.TargetUserId != 0 && unit.TargetUserId != AppModel.UserId;
		}

		public static Boolean CheckIfCurrentUserIsATarrget(Unit unit)
		{
			// Either another user's unit is aimed at the current user, or a unit is moving back
			// with no target user; && binds before ||.
			return unit.OwnerUserId != AppModel.UserId && unit.TargetUserId == AppModel.UserId ||
			       unit.StateMovingBack != null && unit.TargetUserId == 0;
		}

		public static IEnumerable<TroopInSectorItemContext> CreateAllyUnitsList(UserReadContext user,
			List<Unit> units,
			TroopsFilterCategories filter,
			Action loadLocation = null, bool needHeader = true, bool isGeneralList = true)
		{
			// Select is lazy, so each enumeration builds new contexts. With three units and both
			// flags true, index 0 is first and index 2 is last; an empty list yields nothing.
			return units.Select((unit, i) =>
			{
				var result = new TroopInSectorItemContext();
				var parameters =
					new TroopInSectorItemContext.Params
					{
						IsFirstInList = needHeader && i == 0,
						CurrnentUnit = unit,
						Filter = filter,
						IsLastInList = i == units.Count - 1 && isGeneralList,
						LoadLocations = loadLocation,
						ItemUsageType = TroopInSectorItemContext.UsageType.UnitInfo
					};
				result.Set(user, parameters);
				// Only the first item carries the whole unit list in its TroopsParameters.
				if (i == 0)
				{
					result.TroopsParameters.Set(user, units, filter, TroopsOwnerType.Foreigh);
				}
				return result;
			});
		}

		private static TroopInSectorItemContext GetEmitterGeneralTroopsCategory(UserReadContext user, Location location,
			bool isLowRang)
		{
			var newItem = new TroopInSectorItemContext();
			// TargetId is the negated location id; CheckUserSquadAmountInEmitter takes Math.Abs of
			// such ids to find the location again.
			var param = new TroopInSectorItemContext.Params
			            {
				            Filter = TroopsFilterCategories.AllUnitsInEmitter,
				            TargetId = -location.Id,
				            IsFirstInList = true,
				            IsLastInList = true,
				            IsUnclickable = isLowRang,
				            ItemUsageType = TroopInSectorItemContext.UsageType.GeneralInfo
			            };
			newItem.Set(user, param);
			// isLowRang also restricts the counted units to the current user's, and it makes the
			// item unclickable.
			newItem.TroopsParameters.Set(user, GetAllyTroopsInEmitter(location, isLowRang),
				TroopsFilterCategories.AllUnitsInEmitter,
				TroopsOwnerType.Foreigh);

			return newItem;
		}

		public static bool CheckIfIsFreeUnitSlot(int slotId)
		{
			var info = StaticData.Current.TowerData.GetUnitSlotById(slotId);
			// A slot with no static entry counts as not free.
			return info != null && info.IsPayFree();
		}

		public static IEnumerable<TroopInSectorItemContext> GetEmitterGeneralTroopsCategories(UserReadContext user,
			Location location, bool isLowRang)
		{
			// Wraps the single emitter category in a sequence so callers can treat it like the
			// command center list.
			return Enumerable.Repeat(GetEmitterGeneralTroopsCategory(user, location, isLowRang), 1);
		}

		public static IEnumerable<TroopInSectorItemContext> GetCommandCenterTroopsCategories(UserReadContext user)
		{
			// An iterator: each enumeration re-runs the troop filter and builds new items, and no
			// item is marked first.
			for (var i = 0; i < CommandCenterTroopsCategory.Length; i++)
			{
				var category = (TroopsFilterCategories) CommandCenterTroopsCategory[i];
				var item = new TroopInSectorItemContext();
				var param = new TroopInSectorItemContext.Params
				            {
					            IsFirstInList = false,
					            IsLastInList = i == CommandCenterTroopsCategory.Length - 1,
					            Filter = category,
					            TargetId = AppModel.UserId,
					            ItemUsageType = TroopInSectorItemContext.UsageType.GeneralInfo
				            };
				item.Set(user, param);
				// Default FilterSettings are used, so the category alone decides which troops are
				// attached.
				var troops = TroopsFilterHelper.GetFilteredTroops(user, category,
					new TroopsFilterHelper.FilterSettings());
				item.TroopsParameters.Set(user, troops, category, TroopsOwnerType.Foreigh);
				yield return item;
			}
		}

		public static List<Unit> GetAllyUnits(Location location)
		{
			// Only other users' units in a sector that carry troops, ordered by UnitId so the list
			// order stays stable between calls.
			return
				location.GameData.WorldData.Units.Where(
					unit =>
					unit.StateInTargetSector != null && unit.OwnerUserId != AppModel.UserId && unit.TroopsPayload != null &&
					unit.TroopsPayload.Troops != null).OrderBy(unit => unit.UnitId).ToList();
		}

		public static List<Unit> GetYoursAllyUnits(Location location)
		{
			// Unlike GetAllyUnits, no payload check and no ordering is applied.
			return location.GameData.WorldData.Units.Where(
					unit => unit.StateInTargetSector != null && unit.OwnerUserId == AppModel.UserId).
				                ToList();
		}

		/// <summary>
		/// A tower slot's units, shown as its garrison. The units keep no general army apart from
		/// the garrison, so they are given back as found, in a tower or a mine alike.
		/// </summary>
		public static List<Unit> ReplaceGenArmyToGarrisonInEmitter(List<Unit> units, Assets.Model.Base.Gameplay.Locations.LocationType locationType)
		{
			return units;
		}

		public static TroopInSectorItemContext CreateEmptyTroopInSectorItem(UserReadContext user, bool isFirst,
			TroopsFilterCategories filter)
		{
			// The first empty item shows the empty-list text; later ones are shown as a warning
			// message; both are unclickable and closed as last.
			return ContextUtils.Make<TroopInSectorItemContext, TroopInSectorItemContext.Params>(user,
				new TroopInSectorItemContext.Params
				{
					IsFirstInList = isFirst,
					Filter = filter,
					IsLastInList = true,
					IsUnclickable = true,
					ItemUsageType = isFirst ? TroopInSectorItemContext.UsageType.EmptyUnitInfo : TroopInSectorItemContext.UsageType.WarningMessage
				});
		}
		#endregion

		private static IEnumerable<Unit> GetAllyTroopsInEmitter(Location location, bool onlyThisUser)
		{
			// With onlyThisUser false, every unit in a target sector counts, whoever owns it.
			return
				location.GameData.WorldData.Units.Where(
					unit => unit.StateInTargetSector != null && (!onlyThisUser || unit.OwnerUserId == AppModel.UserId));
		}

		public static bool CheckUserSquadAmountInEmitter(UserReadContext user, long emitterId)
		{
			// Math.Abs lets callers pass the negated ids used as TargetId for emitter items; only
			// cached locations with tower data match.
			var emitter = user.Locations.CachedLocations.FirstOrDefault(l => l.GameData.TowerData != null && l.Id == Math.Abs(emitterId));
			if (emitter == null)
			{
				return false;
			}
			var troops = user.Units.GetAllyTroopsInEmitterAmount(emitter, true);
			// An unknown emitter and an emitter with no units of the current user both give false.
			return troops != 0;
		}

		public static TroopInSectorItemContext.UsageType GetItemUsageType(TowerUnitSlot slot, Location location, bool oneofThreeLowRanks, bool unitInOtherSlot)
		{
			// Checks run in order: no slot, occupied slot, free slot, then the paid state from
			// static data.
			if (slot == null)
			{
				return TroopInSectorItemContext.UsageType.GeneralInfo;
			}
			if (slot.UserId.HasValue)
			{
				// An occupied slot is shown as an ally's only when the viewer is low rank and the
				// occupant is someone else.
				return oneofThreeLowRanks && slot.UserId.Value != AppModel.UserId
					       ? TroopInSectorItemContext.UsageType.AllyTower : TroopInSectorItemContext.UsageType.Tower;
			}
			if (slot.IsFree())
			{
				return unitInOtherSlot || oneofThreeLowRanks
					       ? TroopInSectorItemContext.UsageType.FreeTower
					       : TroopInSectorItemContext.UsageType.PayFreeTower;
			}
			var info = StaticData.Current.TowerData.GetUnitSlotById(slot.SlotId);
			// A paid, not bought slot shows as PayCiperTower when GetChiperNotBoughtSlot finds a
			// slot, else PayGoldTower; a missing static entry or a slot that is bought or not paid
			// gives GeneralInfo.
			return (info == null) ? TroopInSectorItemContext.UsageType.GeneralInfo : 
				   (info.IsPaid() && !slot.Bought) ? ((GetChiperNotBoughtSlot(location, info.Price) != null) ?
				   TroopInSectorItemContext.UsageType.PayCiperTower : TroopInSectorItemContext.UsageType.PayGoldTower) : TroopInSectorItemContext.UsageType.GeneralInfo;
		}

		private static TowerUnitSlot GetChiperNotBoughtSlot(Location location, Resources resources)
		{
			if (location == null || resources == null)
			{
				return null;
			}
			// Returns the first slot either lacking static data or paid, not bought and priced
			// strictly below the given gold amount. With a given price of 100 gold, a slot costing
			// 80 matches and one costing 100 does not.
			return location.GameData.TowerData.UnitSlots.FirstOrDefault(
				s =>
				{
					var towerInfo = StaticData.Current.TowerData.GetUnitSlotById(s.SlotId);
					return towerInfo == null || (towerInfo.IsPaid() && !s.Bought && towerInfo.Price.GoldMoney < resources.GoldMoney);
				});
		}
	}
}
