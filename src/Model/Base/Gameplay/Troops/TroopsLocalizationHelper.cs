/*
 * Maps troop orders, unit movements, filter categories and troop groups to localization keys for
 * troop and command-center screens. Methods keyed by TroopsOrderId, filter category, target type
 * or group return raw keys for the caller to localize, while the UnitOrderId title methods and the
 * caravan text return text already passed through Localizer.Instance. Unmatched cases mostly yield
 * an empty string, but GetMovingUnitTargetTitle throws instead.
 */
namespace Assets.Model.Base.Gameplay.Troops
{
	using System;
	using Assets.Model.Base.Common.Localization;
	using Common.SceneObjectTypes.Info;
	using Map;
	using Units;
	using ViewModel.Base.Common.Misc;

	public static class TroopsLocalizationHelper
	{
		/// <summary>
		/// Key order here is all, mine, ally; index 0 is the same key as index 0 of TypeFilterStr.
		/// </summary>
		public static readonly string[] OwnerFilterStr
			= {
				"forms-troopsInfo-filterAll",
				"forms-troopsInfo-filterMine",
				"forms-troopsInfo-filterAlly"
			};

		public static readonly string[] TypeFilterStr
			= {
				"forms-troopsInfo-filterAll",
				"forms-troopsInfo-filterAttack",
				"forms-troopsInfo-filterDefense",
				"forms-troopsInfo-filterIntelligence"
			};
		/// <summary>
		/// Caravans are checked first because they carry a trading payload; a returning unit whose
		/// target id is 0 is titled as reinforcement, any other returning unit gets the return key,
		/// and an outgoing troop unit gets the title of its payload order.
		/// </summary>
		public static string GetMovingUnitOrderIdTitle(Unit unit)
		{
			if (unit.TradingPayload != null)
			{
				return unit.StateMovingBack == null ? "forms-commandCenter-movingUnits-caravan" : "forms-commandCenter-movingUnits-caravanReturns";
			}

			if (unit.StateMovingBack != null && unit.TargetUserId == 0)
			{
				return GetOrderIdTitle(TroopsOrderId.Reinforcement);
			}

			return unit.StateMovingBack == null ? GetOrderIdTitle(unit.TroopsPayload.Order) : "forms-common-troopsOrderIdReturn";
		}

		/// <summary>
		/// Returns a raw key; orders not listed yield an empty string.
		/// </summary>
		public static string GetOrderIdTitle(TroopsOrderId orderId)
		{
			switch (orderId)
			{
				case TroopsOrderId.Reinforcement:
					return "forms-common-troopsOrderIdReinforcement";
				case TroopsOrderId.Robbery:
					return "forms-common-troopsOrderIdRobbery";
				case TroopsOrderId.Intelligence:
					return "forms-common-troopsOrderIdIntelligence";
				case TroopsOrderId.Bunker:
					return "forms-common-troopsOrderIdBunker";
				case TroopsOrderId.Return:
					return "forms-common-troopsOrderIdReturn";
				case TroopsOrderId.Occupation:
					return "forms-common-troopsOrderIdOccupation";
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// For reinforcement and raid, being the target picks the 'from user' key. For Return,
		/// owner and target means coming back from the bunker, target but not owner is treated as a
		/// raid from a user, and anything else as a recall.
		/// </summary>
		public static string GetUserOrderIdTitle(UnitOrderId unitOrderId, bool isCurrentUserOwner, bool isCurrentUserTarget)
		{
			var result = string.Empty;
			switch (unitOrderId)
			{
				case UnitOrderId.Reinforcement:
					result = isCurrentUserTarget ? "forms-commandCenter-movingUnitsReinforcementsFromUser" : "forms-commandCenter-movingUnitsReinforcementsToUser";
					break;
				case UnitOrderId.Robbery:
				case UnitOrderId.Occupation:
					result = isCurrentUserTarget ? "forms-commandCenter-movingUnitsRaidFromUser" : "forms-commandCenter-movingUnitsRaidToUser";
					break;
				case UnitOrderId.Intelligence:
					result = "forms-commandCenter-movingUnitsEspionageToUser";
					break;
				case UnitOrderId.Bunker:
					result = "forms-commandCenter-movingUnitsToBunker";
					break;
				case UnitOrderId.Return:
					if (isCurrentUserOwner && isCurrentUserTarget)
					{
						result = "forms-commandCenter-movingUnitsFromBunker";
					}
					else if (!isCurrentUserOwner && isCurrentUserTarget)
					{
						result = "forms-commandCenter-movingUnitsRaidFromUser";
					}
					else
					{
						result = "forms-commandCenter-movingUnitsRecallFromUser";
					}

					break;
			}

			// Unmatched orders skip localization and return an empty string.
			return result != string.Empty ? Localizer.Instance.Localize(result) : string.Empty;
		}

		/// <summary>
		/// Bunker has no mine-location title and falls through to the empty result.
		/// </summary>
		public static string GetMineLocationOrderIdTitle(UnitOrderId unitOrderId)
		{
			var result = string.Empty;
			switch (unitOrderId)
			{
				case UnitOrderId.Reinforcement:
					result = "forms-commandCenter-movingUnitsReinforcementsToDeposit";
					break;
				case UnitOrderId.Robbery:
				case UnitOrderId.Occupation:
					result = "forms-commandCenter-movingUnitsRaidToDeposit";
					break;
				case UnitOrderId.Intelligence:
					result = "forms-commandCenter-movingUnitsEspionageToDeposit";
					break;
				case UnitOrderId.Return:
					result = "forms-commandCenter-movingUnitsRecallFromDeposit";
					break;
			}

			return result != string.Empty ? Localizer.Instance.Localize(result) : string.Empty;
		}

		/// <summary>
		/// Same mapping for raid locations; intelligence uses the deposit espionage key.
		/// </summary>
		public static string GetRaidLocationOrderIdTitle(UnitOrderId unitOrderId)
		{
			var result = string.Empty;
			switch (unitOrderId)
			{
				case UnitOrderId.Reinforcement:
					result = "forms-commandCenter-movingUnitsReinforcementsToLocation";
					break;
				case UnitOrderId.Robbery:
				case UnitOrderId.Occupation:
					result = "forms-commandCenter-movingUnitsRaidToLocation";
					break;
				case UnitOrderId.Intelligence:
					result = "forms-commandCenter-movingUnitsEspionageToDeposit";
					break;
				case UnitOrderId.Return:
					result = "forms-commandCenter-movingUnitsRecallFromLocation";
					break;
			}

			return result != string.Empty ? Localizer.Instance.Localize(result) : string.Empty;
		}

		/// <summary>
		/// Emitter counterpart of the location title methods; Bunker also yields an empty string
		/// here.
		/// </summary>
		public static string GetEmmiterLocationOrderIdTitle(UnitOrderId unitOrderId)
		{
			var result = string.Empty;
			switch (unitOrderId)
			{
				case UnitOrderId.Reinforcement:
					result = "forms-commandCenter-movingUnitsReinforcementsToEmitter";
					break;
				case UnitOrderId.Robbery:
				case UnitOrderId.Occupation:
					result = "forms-commandCenter-movingUnitsRaidToEmitter";
					break;
				case UnitOrderId.Intelligence:
					result = "forms-commandCenter-movingUnitsEspionageToEmitter";
					break;
				case UnitOrderId.Return:
					result = "forms-commandCenter-movingUnitsRecallFromEmitter";
					break;
			}

			return result != string.Empty ? Localizer.Instance.Localize(result) : string.Empty;
		}

		/// <summary>
		/// A null filter and categories without their own empty-list key both get the generic
		/// no-troops key.
		/// </summary>
		public static string GetEmptyListText(TroopsFilterCategories? filter)
		{
			if (filter == null)
			{
				return "forms-commandCenter-NoTroops";
			}

			if (filter != null)
			{
				switch (filter.Value)
				{
					case TroopsFilterCategories.ThisUserInBunker:
						return "forms-troopsSending-noTroopsInBunkerToSend";
					case TroopsFilterCategories.ThisUserAll:
						return "forms-troopsInfo-thisUserAllTroops-empty";
					case TroopsFilterCategories.AllFriendly:
						return "forms-troopsInfo-allFriendlyTroopsInSector-empty";
					case TroopsFilterCategories.AllyUnitsAll:
						return "forms-commandCenter-tabTroopsInSector-emptyAllyUnitsList";
				}
			}

			return "forms-commandCenter-NoTroops";
		}

		/// <summary>
		/// A returning caravan gets the returning text whatever its ownership; otherwise ownership
		/// chooses the 'to' or 'from' key.
		/// </summary>
		public static string GetTradingUnitInfoText(UserReadContext user, Unit unit, bool isCurrUserOwner)
		{
			if (unit == null || unit.TradingPayload == null)
			{
				return string.Empty;
			}

			if (unit.StateMovingBack != null)
			{
				// unit comes back
				return Localizer.Instance.Localize("forms-commandCenter-movingCaravansReturning-from");
			}
			var key = isCurrUserOwner ? "forms-commandCenter-movingCaravans-to" : "forms-commandCenter-movingCaravans-from";
			return Localizer.Instance.Localize(key);
		}

		public static string GetMovingUnitTargetTitle(bool isCurrentUser, Unit unit, bool isEmitter)
		{
			switch (unit.TargetTypeId)
			{
				case MapObjectTypeId.UserOrLocation:
					// A non-negative TargetUserId names a user; a negative one names a location.
					if (unit.TargetUserId >= 0)
					{
						if (unit.TradingPayload != null)
						{ // unit presents trading caravan.move to user
							return unit.StateMovingBack == null && unit.OwnerUserId == AppModel.UserId
								? "forms-commandCenter-movingUnits-caravanToUser" : "forms-commandCenter-movingUnitsUnitFromUser";
						}
						// unit presents very common troops unit.Then move to user
						if (unit.TroopsPayload == null)
						{
							// A unit heading to a user must carry either a trading or a troops
							// payload; anything else throws.
							throw new Exception("MovingUnit: underfined unit aim");
						}

						// Checked before the return and bunker cases, so another user's unit
						// heading to the current user gets this key whatever its order.
						if (unit.OwnerUserId != AppModel.UserId && unit.TargetUserId == AppModel.UserId)
						{
							// another user's unit moving to current user
							return "forms-commandCenter-movingUnitsUnitToCurrentUser";
						}
						// return legs for all and bunker, bunker return for current user
						if (unit.TroopsPayload.Order == TroopsOrderId.Return || unit.StateMovingBack != null)
						{
							// isCurrentUser selects the bunker return key; other viewers see a
							// unit coming from a user.
							return !isCurrentUser ? "forms-commandCenter-movingUnitsUnitFromUser" : "forms-commandCenter-movingUnitsUnitFromBunker";
						}
						if (unit.TroopsPayload.Order != TroopsOrderId.Bunker)
						{ // just very common troops unit.Then move to user
							return "forms-commandCenter-movingUnitsUnitToUser";
						}
						return "forms-commandCenter-movingUnitsUnitToBunker";
					}
					// trg user id presents location id
					if (isEmitter)
					{
						// Emitter locations get their own keys; other locations fall through to
						// the generic location keys below.
						return unit.StateMovingBack != null ? "forms-commandCenter-movingUnitsUnitFromEmitter" : "forms-commandCenter-movingUnitsUnitToEmitter";
					}

					return unit.StateMovingBack != null
						? "forms-commandCenter-movingUnitsUnitFromLocation"
						: "forms-commandCenter-movingUnitsUnitToLocation";

				// Raid locations ignore isCurrentUser and isEmitter; only the movement direction
				// matters.
				case MapObjectTypeId.RaidLocation:
					return unit.StateMovingBack ==
						   null ? "forms-commandCenter-movingUnitsUnitToRaidLocation" : "forms-commandCenter-movingUnitsUnitFromRaidLocation";
				default:
					// Any other target type throws, so callers may only pass user, location or
					// raid-location targets.
					throw new Exception("Underfined MapObjectType");
			}
		}

		public static string GetTroopsInfoTitle(TroopsFilterCategories filter, Unit unit, long? targetId = null)
		{
			switch (filter)
			{
				case TroopsFilterCategories.AllyUnitInEmitter:
					return "forms-emitter-unitsTab-reinforcementUnit";
				case TroopsFilterCategories.AllFriendly:
				case TroopsFilterCategories.ThisUserAll:
				case TroopsFilterCategories.AllyUnitsAll:
				case TroopsFilterCategories.AllyUnit:
				case TroopsFilterCategories.ThisUserInOtherSector:
					// A negative targetId marks a location target and selects the location title;
					// null or non-negative ids give the in-sector title.
					return targetId != null && (targetId != null && targetId < 0)
						? "forms-troopsInfo-title-troopsInLocation" : "forms-commandCenter-inSectorFriendlyTroops";
				case TroopsFilterCategories.AllUnitsInEmitter:
					return "forms-troopsInfo-troopsInEmitter";
				case TroopsFilterCategories.ThisUserInBunker:
					return "forms-commandCenter-inSectorTroopsInBunker";
				// Moving needs a unit; without one the method falls through to an empty string.
				case TroopsFilterCategories.Moving:
					if (unit != null)
					{
						return GetMovingUnitOrderIdTitle(unit);
					}

					break;
			}

			return string.Empty;
		}

		public static string GetTroopsGroupIdTitle(int groupId)
		{
			// The int is cast to TroopsGroupId; values outside the listed groups give an empty
			// string.
			switch ((TroopsGroupId)groupId)
			{
				case TroopsGroupId.Infantry:
					return "forms-common-troopsGroupIdInfantry";
				case TroopsGroupId.Armoured:
					return "forms-common-troopsOrderIdArmoured";
				case TroopsGroupId.Artillery:
					return "forms-common-troopsOrderIdArtillery";
				case TroopsGroupId.Aerospace:
					return "forms-common-troopsOrderIdAerospace";
				case TroopsGroupId.Robots:
					return "forms-common-troopsOrderIdRobots";
				default:
					return string.Empty;
			}
		}
	}
}
