/*
 * Represents an army as a map from troop type id to unit count, plus a separate premium map, and
 * provides arithmetic on it. Additions ignore non-positive counts, and removals delete a type once
 * its count reaches zero, so the map normally holds only positive entries and IsEmpty means no
 * units. Most operations come in two forms. The instance form changes this object. The static form
 * first copies its input through the copy constructor and then applies the same instance method.
 * Kind and capacity queries look up each type id in static data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Json;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Troops
{
	public class Troops
	{
		public Troops() {}
		
		/// <summary>
		/// Copies by re-adding each entry, so zero or negative counts in the source are dropped;
		/// PremiumData is not copied.
		/// </summary>
		public Troops(Troops troops) 
		{
			AddTroops(troops);
		}
		
		public Troops(TroopsTypeId typeId, long count) 
		{
			AddTroops(typeId, count);
		}
		
		public Troops(int typeId, long count) 
		{
			AddTroops(typeId, count);
		}
		
		[JsonAttribute("t")]
		public Dictionary<int, long> CountByType = new Dictionary<int, long>();
		
		/// <summary>
		/// Premium amounts keyed by troops type id; a reward lists them as troops boosts.
		/// </summary>
		[JsonAttribute("p")]
		public Dictionary<int, double> PremiumData = new Dictionary<int, double>();
		
		public bool IsEmpty => 
			CountByType.Count == 0;
		
		public bool IsInvalid() 
		{
			return IsNegative() || IsHuge();
		}
		
		public bool IsNegative() 
		{
			return CountByType.Any(t => t.Value < 0);
		}
		
		public bool IsHuge() 
		{
			// Counts above this threshold are out of range; IsInvalid combines this check with the
			// negative check.
			return CountByType.Any(t => t.Value > 999999999);
		}
		
		public long Get(TroopsTypeId troopsTypeId) 
		{
			// A missing type leaves count at its default, so absent types read as 0.
			long count;
			CountByType.TryGetValue((int)troopsTypeId, out count);
			return count;
		}
		
		public Troops GetTroopsOfKind(TroopsKindId kind)
		{
			var result = new Troops();
			foreach(var troop in CountByType) {
				// The kind comes from static data for each type id, and matching entries are
				// copied unchanged.
				if(StaticData.GetObjectType(troop.Key).TroopsInfo.KindId == kind) {
					result.CountByType.Add(troop.Key, troop.Value);
				}
			}
						
			return result;
		}
		
		public static Troops AddTroops(Troops initial, Troops added) 
		{
			var result = new Troops(initial);
			result.AddTroops(added);
			return result;
		}
		
		public void AddTroops(Troops troops) 
		{
			foreach (var entry in troops.CountByType) {
				AddTroops(entry.Key, entry.Value);
			}
		}
		
		public Troops AddTroops(TroopsTypeId typeId, long count) 
		{
			return AddTroops((int)typeId, count);
		}
		
		public Troops AddTroops(int typeId, long count) 
		{
			// Non-positive counts are ignored, so adding never lowers a count or creates a zero
			// entry; returning this allows chained calls.
			if (count <= 0) {
				return this;
			}
			
			if (!CountByType.ContainsKey(typeId)) {
				CountByType[typeId] = count;
			} else {
				CountByType[typeId] += count;
			}

			return this;
		}
		
		public Troops AddTroopsSequence(Dictionary<int, long> troops) 
		{
			// Returns null for null input; otherwise returns this after adding each entry through
			// AddTroops, which skips non-positive counts.
			if (troops == null) return null;
			
			var count = troops.Count;
			for (var i = 0; i < count; ++i) {
				var key = troops.Keys.ElementAt(i);
				AddTroops(troops.Keys.ElementAt(i), troops[key]);
			}	

			return this;
		}
		
		public static Troops SumTroops(IEnumerable<Troops> troopsList) {
			var sum = new Troops();

			foreach (var item in troopsList) {
				sum.AddTroops(item);
			}

			return sum;
		}
		
		public bool CanRemove(Troops troops) {
			// The same instance can always give up its own troops. Otherwise each positive
			// requested count must be matched by at least as many units here, and non-positive
			// requests are skipped. Example: holding {1:10}, asking for {1:10, 2:0} passes, while
			// asking for {1:11} fails.
			if (this == troops) {
				return true;
			}
			
			foreach (var entry in troops.CountByType) {
				if (entry.Value <= 0) {
					continue;
				}
				
				long count;
				if (!CountByType.TryGetValue(entry.Key, out count) || count < entry.Value) {
					return false;
				}
			}
			
			return true;
		}
		
		public void RemoveStrategyTroops()
		{
			// Keys are copied to a list first, because removing from the dictionary while
			// enumerating it would throw.
			var countByTypesKeys = CountByType.Keys.ToList();
			foreach (var key in countByTypesKeys) {
				TroopsTypeId troopsTypeId = (TroopsTypeId)key;
				if (troopsTypeId.IsStrategyUnit()) {
					CountByType.Remove(key);
				}
			}
		}
		
		public static Troops RemoveTroops(Troops initial, Troops removed) 
		{
			var result = new Troops(initial);
			result.RemoveTroops(removed);
			return result;
		}
		
		public static Troops RemoveTroopsSafe(Troops initial, Troops removed) 
		{
			var result = new Troops(initial);
			result.RemoveTroopsSafe(removed);
			return result;
		}
		
		public void RemoveTroops(Troops troops) {
			RemoveTroops(troops, true);
		}
		
		public void RemoveTroopsSafe(Troops troops) 
		{
			RemoveTroops(troops, false);
		}
		
		private void RemoveTroops(Troops troops, bool error) {
			foreach (var entry in troops.CountByType) {
				RemoveTroops(entry.Key, entry.Value, error);
			}
		}
		
		private void RemoveTroops(int sceneObjectTypeId, long count, bool error) 
		{
			// In error mode a shortfall throws ClientLogicException. In safe mode a missing type
			// is skipped, and a request larger than the held count is clamped to that count.
			if (!CountByType.ContainsKey(sceneObjectTypeId)) {
				if (error) {
					throw new ClientLogicException(ErrorCode.Generic_TroopsWrongCount, "Unable to remove more troops than exists (needed {0} of {1} type, found 0)", count, sceneObjectTypeId);
				} else {
					return;
				}
			}

			if (CountByType[sceneObjectTypeId] < count) {
				if (error) {
					throw new ClientLogicException(ErrorCode.Generic_TroopsWrongCount, "Unable to remove more troops than exists (needed {0} of {1} type, found {2})", count, sceneObjectTypeId, CountByType[sceneObjectTypeId]);
				} else {
					count = CountByType[sceneObjectTypeId];
				}
			}

			// Removing exactly the held count deletes the key instead of leaving a zero entry.
			if (CountByType[sceneObjectTypeId] == count) {
				CountByType.Remove(sceneObjectTypeId);
			} else {
				CountByType[sceneObjectTypeId] -= count;
			}
		}
		
		public void ScaleTroops(double coef) 
		{
			// A coefficient of exactly 1 returns early and leaves the counts untouched.
			if (coef == 1.0) {
				return;
			}
			
			var countByTypesKeys = CountByType.Keys.ToList();
			foreach (var key in countByTypesKeys) {
				// Math.Round rounds half to even by default: with coef 0.5, 3 becomes 2 and 5 also
				// becomes 2. A result of 0 removes the type.
				var count = (long)Math.Round(CountByType[key]*coef);
				if (count == 0) {
					CountByType.Remove(key);
				} else {
					CountByType[key] = count;
				}
			}
		}
		
		public static Troops ScaleTroops(Troops troops, double coef) 
		{
			var result = new Troops(troops);
			result.ScaleTroops(coef);
			return result;
		}
		
		public void ScaleTroopsNoRound(double coef) 
		{
			if (coef == 1.0) {
				return;
			}
			
			var countByTypesKeys = CountByType.Keys.ToList();
			foreach (var key in countByTypesKeys) {
				// The cast truncates toward zero instead of rounding: with coef 0.5, 3 becomes 1
				// and 1 becomes 0, which removes the type.
				var count = (long)(CountByType[key]*coef);
				if (count == 0) {
					CountByType.Remove(key);
				} else {
					CountByType[key] = count;
				}
			}
		}
		
		public static Troops ScaleTroopsNoRound(Troops troops, double coef) 
		{
			var result = new Troops(troops);
			result.ScaleTroopsNoRound(coef);
			return result;
		}
		
		public static Troops From(int sceneObjectType, long count) 
		{
			var result = new Troops();
			result.AddTroops(sceneObjectType, count);
			return result;
		}
		
		public static Troops From(TroopsTypeId sceneObjectType, long count)
		{
			var result = new Troops();
			result.AddTroops(sceneObjectType, count);
			return result;
		}
		
		/// <summary>
		/// Returns the total number of units across all types, not the carrying capacity; see
		/// GetTroopsCapacity for that.
		/// </summary>
		public long Capacity() 
		{
			long res = 0;
			foreach (var count in CountByType.Values) {
				res += count;
			}

			return res;
		}
		
		/// <summary>
		/// Compares only CountByType: the key counts must be equal, and every entry in the other
		/// set must match here, where a key missing here reads as 0. PremiumData is ignored, and
		/// this overload does not replace object.Equals.
		/// </summary>
		public bool Equals(Troops troops)
		{
			if (CountByType.Count != troops.CountByType.Count)
				return false;
			
			foreach (var entry in troops.CountByType) {
				long count;
				CountByType.TryGetValue(entry.Key, out count);
				
				if (count != entry.Value) {
					return false;
				}
			}
			
			return true;
		}
		
		public bool HasAttack()
		{
			return HasTroopsOfType(TroopsKindId.Attacking);
		}
		
		public bool HasDefense()
		{
			return HasTroopsOfType(TroopsKindId.Defensive);
		}
		
		private bool HasTroopsOfType(TroopsKindId kind)
		{
			if (CountByType == null || CountByType.Count == 0)
				return false;
				
			foreach(var pair in CountByType) {
				var troopType = StaticData.GetObjectType(pair.Key);
				// Types without static data or troops info are skipped instead of failing.
				if(troopType == null || troopType.TroopsInfo == null)
					continue;
				
				if(troopType.TroopsInfo.KindId == kind)
					return true;
			}
			
			return false;
		}
		
		public double GetTroopsCapacity(Dictionary<int, double> capacityBonusByTroopsTypeId, ResourceTypeId resourceTypeId, Resources resourceCoeff) 
		{
			if (CountByType == null || CountByType.Count == 0) {
				return 0;
			}
		
			var carry = 0.0;
			// Without coefficients the resource factor is 1.
			var resourceCoeffValue = (resourceCoeff != null) ? resourceCoeff.FromType(resourceTypeId) : 1.0d;
			
			foreach (var pair in CountByType) {

				var troopType = StaticData.GetObjectType(pair.Key);
				if (troopType == null) continue;
			
				var bonus = 0.0;
				if (capacityBonusByTroopsTypeId != null) {
					capacityBonusByTroopsTypeId.TryGetValue(troopType.Id, out bonus);
				}
			
				// Each type adds its level-0 ResourcesCapacity times (1 + bonus percent / 100)
				// times unit count times the resource factor. Example: capacity 10, bonus 20, 5
				// units and factor 1 give 10 * 1.2 * 5 = 60.
				carry += troopType.TroopsInfo.LevelInfos[0].ResourcesCapacity * (1 + bonus * 0.01) * pair.Value * resourceCoeffValue;
			}
			
			return carry;
		}
	}
}
