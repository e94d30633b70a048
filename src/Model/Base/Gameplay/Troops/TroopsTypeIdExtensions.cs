/*
 * Maps troop type ids between their regular, gold, mutant and red variants and answers membership
 * questions about type ids. The static constructor fills a set with every enum value and builds
 * four lookup tables, one per variant kind. Each table is keyed by any variant of a family and
 * points to that family's variant of its kind. The To* methods read these tables, and each Is*
 * variant check tests whether a type maps to itself. Robot ids are a fixed literal set checked
 * against raw ints.
 */
using System;
using System.Collections.Generic;

namespace Assets.Model.Base.Gameplay.Troops
{
	public static class TroopsTypeIdExtensions
	{
		/// <summary>
		/// Every value declared in TroopsTypeId, filled once by the static constructor; IsValid
		/// consults it.
		/// </summary>
		private static readonly HashSet<int> TroopsTypeIds;

		/// <summary>
		/// Each map sends a registered variant id to the family's id of the map's kind, and an id
		/// of that kind maps to itself.
		/// </summary>
		private static readonly Dictionary<int, int> ToRegularMap;
		private static readonly Dictionary<int, int> ToGoldMap;
		private static readonly Dictionary<int, int> ToMutantMap;
		private static readonly Dictionary<int, int> ToRedMap;

		/// <summary>
		/// Fixed robot ids, matched against raw ints by IsRobot and independent of the variant
		/// tables.
		/// </summary>
		private static readonly HashSet<int> RobotTypeIds = new HashSet<int>
		{
			34,
			35,
			36,

			88,
			89,
			90,

			9006,
			9007,
			9008,
			9009,
			9010,
			9016,
			9037,

			9011,
			9012,
			9013,
			9014,
			9017,
			9038,
		};

		static TroopsTypeIdExtensions()
		{
			TroopsTypeIds = new HashSet<int>();
			foreach (TroopsTypeId typeId in Enum.GetValues(typeof(TroopsTypeId)))
			{
				TroopsTypeIds.Add((int)typeId);
			}

			ToRegularMap = new Dictionary<int, int>();
			ToGoldMap = new Dictionary<int, int>();
			ToMutantMap = new Dictionary<int, int>();
			ToRedMap = new Dictionary<int, int>();

			// Each call registers one family; families lacking mutant or red variants pass fewer
			// arguments, e.g. IncubatorUnit4 has only gold, so ToMutant on it returns -1.
			Add(TroopsTypeId.InfantryUnit1, TroopsTypeId.InfantryUnit1Gold, TroopsTypeId.InfantryUnit1Mutant);
			Add(TroopsTypeId.InfantryUnit2, TroopsTypeId.InfantryUnit2Gold, TroopsTypeId.InfantryUnit2Mutant);
			Add(TroopsTypeId.InfantryUnit3, TroopsTypeId.InfantryUnit3Gold, TroopsTypeId.InfantryUnit3Mutant);
			Add(TroopsTypeId.InfantryUnit4, TroopsTypeId.InfantryUnit4Gold, TroopsTypeId.InfantryUnit4Mutant);

			Add(TroopsTypeId.ArmoredUnit1, TroopsTypeId.ArmoredUnit1Gold, TroopsTypeId.ArmoredUnit1Mutant);
			// Red variants attach to selected families only; here RedUnit2 joins the ArmoredUnit2
			// family, so ToRed maps its regular, gold and mutant ids to RedUnit2.
			Add(TroopsTypeId.ArmoredUnit2, TroopsTypeId.ArmoredUnit2Gold, TroopsTypeId.ArmoredUnit2Mutant, TroopsTypeId.RedUnit2);
			Add(TroopsTypeId.ArmoredUnit3, TroopsTypeId.ArmoredUnit3Gold, TroopsTypeId.ArmoredUnit3Mutant, TroopsTypeId.RedUnit1);
			Add(TroopsTypeId.ArmoredUnit4, TroopsTypeId.ArmoredUnit4Gold, TroopsTypeId.ArmoredUnit4Mutant);

			Add(TroopsTypeId.ArtilleryUnit1, TroopsTypeId.ArtilleryUnit1Gold, TroopsTypeId.ArtilleryUnit1Mutant, TroopsTypeId.RedUnit3);
			Add(TroopsTypeId.ArtilleryUnit2, TroopsTypeId.ArtilleryUnit2Gold, TroopsTypeId.ArtilleryUnit2Mutant);
			Add(TroopsTypeId.ArtilleryUnit3, TroopsTypeId.ArtilleryUnit3Gold, TroopsTypeId.ArtilleryUnit3Mutant);
			Add(TroopsTypeId.ArtilleryUnit4, TroopsTypeId.ArtilleryUnit4Gold, TroopsTypeId.ArtilleryUnit4Mutant, TroopsTypeId.RedUnit4);

			Add(TroopsTypeId.AirUnit1, TroopsTypeId.AirUnit1Gold, TroopsTypeId.AirUnit1Mutant);
			Add(TroopsTypeId.AirUnit2, TroopsTypeId.AirUnit2Gold, TroopsTypeId.AirUnit2Mutant, TroopsTypeId.RedUnit5);
			Add(TroopsTypeId.AirUnit3, TroopsTypeId.AirUnit3Gold, TroopsTypeId.AirUnit3Mutant);
			Add(TroopsTypeId.AirUnit4, TroopsTypeId.AirUnit4Gold, TroopsTypeId.AirUnit4Mutant, TroopsTypeId.RedUnit6);

			Add(TroopsTypeId.DefensiveInfantryUnit1, TroopsTypeId.DefensiveInfantryUnit1Gold, TroopsTypeId.DefensiveInfantryUnit1Mutant);
			Add(TroopsTypeId.DefensiveInfantryUnit2, TroopsTypeId.DefensiveInfantryUnit2Gold, TroopsTypeId.DefensiveInfantryUnit2Mutant);
			Add(TroopsTypeId.DefensiveInfantryUnit3, TroopsTypeId.DefensiveInfantryUnit3Gold, TroopsTypeId.DefensiveInfantryUnit3Mutant);
			Add(TroopsTypeId.DefensiveInfantryUnit4, TroopsTypeId.DefensiveInfantryUnit4Gold, TroopsTypeId.DefensiveInfantryUnit4Mutant);

			Add(TroopsTypeId.SpecialForcesInfantryUnit1, TroopsTypeId.SpecialForcesInfantryUnit1Gold, TroopsTypeId.SpecialForcesInfantryUnit1Mutant);
			Add(TroopsTypeId.SpecialForcesInfantryUnit2, TroopsTypeId.SpecialForcesInfantryUnit2Gold, TroopsTypeId.SpecialForcesInfantryUnit2Mutant);
			Add(TroopsTypeId.SpecialForcesInfantryUnit3, TroopsTypeId.SpecialForcesInfantryUnit3Gold, TroopsTypeId.SpecialForcesInfantryUnit3Mutant);
			Add(TroopsTypeId.SpecialForcesInfantryUnit4, TroopsTypeId.SpecialForcesInfantryUnit4Gold, TroopsTypeId.SpecialForcesInfantryUnit4Mutant);

			Add(TroopsTypeId.IncubatorUnit1, TroopsTypeId.IncubatorUnit1Gold, TroopsTypeId.IncubatorUnit1Mutant);
			Add(TroopsTypeId.IncubatorUnit2, TroopsTypeId.IncubatorUnit2Gold, TroopsTypeId.IncubatorUnit2Mutant);
			Add(TroopsTypeId.IncubatorUnit3, TroopsTypeId.IncubatorUnit3Gold, TroopsTypeId.IncubatorUnit3Mutant);
			Add(TroopsTypeId.IncubatorUnit4, TroopsTypeId.IncubatorUnit4Gold);

			Add(TroopsTypeId.EarlyIncubatorUnit1, TroopsTypeId.EarlyIncubatorUnit1Gold);
			Add(TroopsTypeId.EarlyIncubatorUnit2, TroopsTypeId.EarlyIncubatorUnit2Gold);
			Add(TroopsTypeId.EarlyIncubatorUnit3, TroopsTypeId.EarlyIncubatorUnit3Gold);
			Add(TroopsTypeId.EarlyIncubatorUnit4, TroopsTypeId.EarlyIncubatorUnit4Gold);
		}

		/// <summary>
		/// Registers one family in the maps. A zero mutant or red argument means the variant is
		/// absent. Dictionary.Add throws on a repeated key, so listing an id in two families makes
		/// the static constructor throw and leaves every member of this class unusable.
		/// </summary>
		private static void Add(TroopsTypeId regularType, TroopsTypeId goldType, TroopsTypeId mutantType = 0, TroopsTypeId redType = 0)
		{
			// Only positive values count as present, matching the 0 defaults.
			var hasMutant = (int)mutantType > 0;
			var hasRed = (int)redType > 0;

			ToRegularMap.Add((int)regularType, (int)regularType);
			ToRegularMap.Add((int)goldType, (int)regularType);



			ToGoldMap.Add((int)goldType, (int)goldType);
			ToGoldMap.Add((int)regularType, (int)goldType);


			// With a red variant, every family member maps to it and it maps back to regular and
			// gold; the mutant-red links are added only when a mutant exists too.
			if (hasRed)
			{
				ToRedMap.Add((int) redType, (int) redType);
				ToRedMap.Add((int) goldType, (int) redType);
				ToRedMap.Add((int) regularType, (int) redType);

				ToRegularMap.Add((int) redType, (int) regularType);
				ToGoldMap.Add((int) redType, (int) goldType);

				if (hasMutant)
				{
					ToMutantMap.Add((int) redType, (int) mutantType);
					ToRedMap.Add((int) mutantType, (int) redType);
				}
			}

			// The mutant, regular and gold ids all map to the mutant, and the mutant maps back to
			// regular and gold.
			if (hasMutant)
			{
				ToMutantMap.Add((int)mutantType, (int)mutantType);
				ToMutantMap.Add((int)regularType, (int)mutantType);
				ToMutantMap.Add((int)goldType, (int)mutantType);

				ToRegularMap.Add((int)mutantType, (int)regularType);
				ToGoldMap.Add((int)mutantType, (int)goldType);
			}
		}

		public static bool IsValid(this TroopsTypeId typeId)
		{
			return TroopsTypeIds.Contains((int)typeId);
		}

		public static bool IsRobot(int typeId)
		{
			return RobotTypeIds.Contains(typeId);
		}

		public static TroopsTypeId ToRegular(this TroopsTypeId typeId)
		{
			int value;
			// Unknown ids come back unchanged, unlike the other To* methods, which return -1.
			return (TroopsTypeId)(ToRegularMap.TryGetValue((int)typeId, out value) ? value : (int)typeId);
		}

		public static TroopsTypeId ToGold(this TroopsTypeId typeId)
		{
			int value;
			// Ids with no gold entry yield (TroopsTypeId)-1.
			return (TroopsTypeId)(ToGoldMap.TryGetValue((int)typeId, out value) ? value : -1);
		}

		public static TroopsTypeId ToMutant(this TroopsTypeId typeId)
		{
			int value;
			return (TroopsTypeId)(ToMutantMap.TryGetValue((int)typeId, out value) ? value : -1);
		}

		public static TroopsTypeId ToRed(this TroopsTypeId typeId)
		{
			int value;
			return (TroopsTypeId)(ToRedMap.TryGetValue((int)typeId, out value) ? value : -1);
		}

		/// <summary>
		/// Every numeric value from StrategyUnit1 through StrategyUnit8 inclusive counts, so an id
		/// placed inside that numeric range would count too; StrategyUnit9 is tested on its own.
		/// </summary>
		public static bool IsStrategyUnit(this TroopsTypeId typeId)
		{
			return ((int) TroopsTypeId.StrategyUnit1 <= (int) typeId && (int) typeId <= (int) TroopsTypeId.StrategyUnit8)
				|| (typeId == TroopsTypeId.StrategyUnit9);
		}

		public static bool IsMissileUnit(this TroopsTypeId typeId)
		{
			return (int) typeId == (int) TroopsTypeId.SectorMissile
				|| (int) typeId == (int) TroopsTypeId.SectorMissileStrong;
		}

		/// <summary>
		/// True only for an id that maps to itself in the mutant table; an unmapped id gets -1 from
		/// ToMutant and so yields false.
		/// </summary>
		public static bool IsMutant(this TroopsTypeId typeId)
		{
			var mutant = ToMutant(typeId);
			return mutant == typeId;
		}

		public static bool IsRed(this TroopsTypeId typeId)
		{
			var red = ToRed(typeId);
			return red == typeId;
		}

		/// <summary>
		/// Because ToRegular returns unknown ids unchanged, any id absent from the map, such as a
		/// strategy unit, counts as regular.
		/// </summary>
		public static bool IsRegular(this TroopsTypeId typeId)
		{
			var regular = ToRegular(typeId);
			return regular == typeId;
		}

		public static bool IsGold(this TroopsTypeId typeId)
		{
			var gold = ToGold(typeId);
			return gold == typeId;
		}
	}
}
