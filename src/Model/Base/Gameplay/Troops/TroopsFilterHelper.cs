/*
 * Turns a troops filter category into troop counts per type id, taken from the user's own troops,
 * troop units on the map, or units at an occupied alliance tower, and converts such counts into
 * TroopsCount entries per scene object type. Every gathering path goes through MergeDictionaries,
 * which adds counts into its first dictionary in place, so each path starts from a new dictionary
 * and only reads the unit and user dictionaries it merges from.
 */
namespace Assets.Model.Base.Gameplay.Troops
{
	using System.Collections.Generic;
	using System.Linq;
	using Common.SceneObjectTypes;
	using Common.SceneObjectTypes.Info;
	using Map;
	using Static;
	using ViewModel.Base.Controls;

	public static class TroopsFilterHelper
	{
		public struct Filter
		{
			public TroopsFilterCategories CategoryFilter;
			public TroopsKindId KindIdfilter;
		}

		public struct FilterSettings
		{
			public long? OwnerId;
			public long? UnitId;
			public long? TargetId;
			public int? TowerUnitSlotId;

			public Units.MapObjectTypeId MapObjTypeId;
		}

		/// <summary>
		/// Callers must handle a null result for any category not listed; ThisUserAll is the only
		/// branch that does not build its dictionary here.
		/// </summary>
		public static Dictionary<int, long> GetFilteredTroops(UserReadContext user, TroopsFilterCategories filter, FilterSettings settings)
		{
			switch (filter)
			{
				case TroopsFilterCategories.AllFriendly:
					return GetAllFriendlyTroops(user);
				case TroopsFilterCategories.ThisUserAll:
					return user.Troops.Get().CountByType;
				case TroopsFilterCategories.AllyUnitsAll:
					return GetTroops(user, UnitFilterOwnerId.Ally, TroopsOrderId.All);
				case TroopsFilterCategories.AllyUnit:
					return GetTroops(user, UnitFilterOwnerId.Ally, TroopsOrderId.All, settings.OwnerId);
				case TroopsFilterCategories.ThisUserInBunker:
					return GetTroops(user, UnitFilterOwnerId.ThisUser, TroopsOrderId.Bunker);
				case TroopsFilterCategories.ThisUserInOtherSector:
					return GetTroops(
						user,
						UnitFilterOwnerId.ThisUser,
						TroopsOrderId.All,
						null,
						settings.TargetId,
						UnitFilterStateId.InOtherSector,
						settings.UnitId);
				case TroopsFilterCategories.Moving:
					return GetTroops(
						user,
						UnitFilterOwnerId.Any,
						TroopsOrderId.All,
						null,
						settings.TargetId,
						UnitFilterStateId.Moving,
						settings.UnitId);
				case TroopsFilterCategories.AllUnitsInEmitter:
					return GetTroopsInLocation(user, settings.TargetId, null);
				case TroopsFilterCategories.AllyUnitInEmitter:
					return GetTroopsInLocation(user, settings.TargetId, settings.OwnerId);
			}

			return null;
		}

		public static Dictionary<SceneObjectType, TroopsCount> ConvertTroopsList(
			Dictionary<int, long> troops,
			Dictionary<int, long> looses,
			bool usedInBattleReport)
		{
			// Keys come from troops when given, otherwise from looses, so a losses-only list still
			// yields one entry per lost type with TotalCount left unset.
			var troopsList = troops ?? looses;
			var newList = new Dictionary<SceneObjectType, TroopsCount>();

			foreach (var item in troopsList)
			{
				var troopsCount = new TroopsCount();
				var looseCount = 0L;

				if (looses != null)
					looses.TryGetValue(item.Key, out looseCount);

				// Loss counts are kept only for battle reports; a type missing from looses counts
				// as 0 lost.
				if (usedInBattleReport)
					troopsCount.LooseCount = looseCount;

				long totalCount;
				if (troops != null && troops.TryGetValue(item.Key, out totalCount))
					troopsCount.TotalCount = totalCount;

				newList.Add(StaticData.GetObjectType(item.Key), troopsCount);
			}

			// Callers get null rather than an empty dictionary when no type was converted.
			return newList.Count > 0 ? newList : null;
		}

		/// <summary>
		/// Keeps only types whose level-1 antigen is negative and that have a total count; unlike
		/// ConvertTroopsList it returns an empty dictionary, never null, when nothing qualifies.
		/// </summary>
		public static Dictionary<SceneObjectType, TroopsCount> GetAvailableForMutationTroops(Dictionary<int, long> troops, double maxAntigen)
		{
			var converedTroops = ConvertTroopsList(troops, null, false);
			var availTroops = new Dictionary<SceneObjectType, TroopsCount>();
			if (converedTroops == null)
			{
				return availTroops;
			}

			foreach (var troop in converedTroops.Where(
				troop => troop.Key.TroopsInfo.GetLevelInfo(1).Antigen < 0
				         && troop.Value.TotalCount != null))
			{
				availTroops.Add(troop.Key, troop.Value);
			}

			return availTroops;
		}

		public static long? GetAvailableForMutationTroopsAmount(double troopAntigen, double maxAntigen, long troopsAmount)
		{
			if (troopAntigen >= 0)
			{
				return null;
			}

			// The cap is how many units the antigen budget covers. Example: maxAntigen 100 and
			// troopAntigen -3 give 100 / -3 = -33.3, truncated to -33, then 33; 50 troops become
			// 33, while 20 stay 20.
			var maxTroopsAmount = (int)UnityEngine.Mathf.Abs((int)((float)maxAntigen / (float)troopAntigen));
			return troopsAmount <= maxTroopsAmount ? troopsAmount : maxTroopsAmount;
		}

		#region Get troops from world data

		/// <summary>
		/// Ally units in the sector come first, then this user's own counts are added into that new
		/// dictionary.
		/// </summary>
		private static Dictionary<int, long> GetAllFriendlyTroops(UserReadContext context)
		{
			var troopsInSector = GetTroops(context, UnitFilterOwnerId.Ally, TroopsOrderId.All);
			return MergeDictionaries(troopsInSector, context.Troops.Get().CountByType);
		}

		private static Dictionary<int, long> GetTroops(
			UserReadContext context,
			UnitFilterOwnerId owner,
			TroopsOrderId orderId,
			long? userId = null,
			long? targetUserId = null,
			UnitFilterStateId filterStateId = UnitFilterStateId.InThisSector,
			long? unitId = null)
		{
			var troopsCountByType = new Dictionary<int, long>();

			// Units arrive filtered by type, state, owner and order; each optional id below
			// narrows them further, with null meaning no restriction.
			var units = context.Units.GetUnits(UnitFilterTypeId.Troops, filterStateId, owner, orderId);

			foreach (var unit in units)
			{
				if (userId != null && (unit.OwnerUserId != userId || userId == null))
				{
					continue;
				}
				if ((targetUserId != null && (unit.TargetUserId != targetUserId || targetUserId == null)) ||
					 (unitId != null && (unit.UnitId != unitId || unitId == null)) ||
					 (unit.TroopsPayload.Troops == null))
				{
					continue;
				}

				// MergeDictionaries updates troopsCountByType in place and returns the same
				// instance.
				troopsCountByType = MergeDictionaries(troopsCountByType, unit.TroopsPayload.Troops.CountByType);
			}

			return troopsCountByType;
		}

		private static Dictionary<int, long> GetTroopsInLocation(
			UserReadContext user,
			long? targetUserId,
			long? ownerId)
		{
			var tmpDictionary = new Dictionary<int, long>();

			// Each early return gives an empty dictionary, never null.
			if (targetUserId == null)
			{
				return tmpDictionary;
			}

			var locations = user.Locations.CachedLocations;
			var occupied = user.Alliance.Towers.OccupiedTowerIds;
			if (occupied == null || occupied.Count == 0)
			{
				return tmpDictionary;
			}

			// A location target id may be negative, so its absolute value is matched against the
			// location id; the location must also be a tower the alliance occupies.
			var otherUserTower =
				locations.FirstOrDefault(
					l => l.GameData.TowerData != null
					     && l.Id == System.Math.Abs(targetUserId.Value)
					     && occupied.Contains(l.Id));
			if (otherUserTower == null)
			{
				return tmpDictionary;
			}
			// A null ownerId keeps every unit at the tower; otherwise only that owner's units
			// count.
			var reiforcementUnits = otherUserTower.GameData.WorldData.Units.Where(
				u => ownerId == null || (u.OwnerUserId == ownerId && ownerId != null));

			foreach (var unit in reiforcementUnits)
			{
				if (unit.TroopsPayload == null || unit.TroopsPayload.Troops == null)
				{
					continue;
				}
				tmpDictionary = MergeDictionaries(tmpDictionary, unit.TroopsPayload.Troops.CountByType);
			}

			return tmpDictionary;
		}

		/// <summary>
		/// Adds donor counts into returnedArray, mutating and returning it: {1:5} merged with {1:2,
		/// 3:4} becomes {1:7, 3:4}.
		/// </summary>
		private static Dictionary<int, long> MergeDictionaries(Dictionary<int, long> returnedArray, Dictionary<int, long> donorArray)
		{
			foreach (var donor in donorArray)
			{
				if (!returnedArray.ContainsKey(donor.Key))
				{
					returnedArray.Add(donor.Key, donor.Value);
				}
				else
				{
					returnedArray[donor.Key] += donor.Value;
				}
			}

			return returnedArray;
		}

		#endregion
	}
}
