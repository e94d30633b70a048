/*
 * Identifies raid location types by number. Twelve named types hold 1 to 12. Three Defensive types
 * hold 100 to 102. Numbered Attacking and Defensive pairs fill 13 to 60. The pairs are declared
 * after 100 to 102 but numbered below them. Each value is set explicitly, so the order of
 * declaration does not change any number.
 */
namespace Assets.Model.Base.Gameplay.Raids.Data
{
    public enum RaidLocationTypeId
    {
        RaidersCamp = 1, // "Raiders' Camp"
        AbandonedBase = 2, // "Abandoned Base"
        RuinsOfMetropolis = 3, // "Ruins of a Metropolis"
        MutantsLair = 4, // "Mutants' Lair"
        TrackingStation = 5, // "Tracking Station"
        ShipSkeleton = 6, // "Starship Skeleton"
        OilDerrick = 7, // "Oil Derrick"
        SecretBunker = 8, // "Secret Bunker"
        RefugeeCamp = 9, // "Refugees' Camp"
        Settlement = 10, // "Residential Area"
        Bunker = 11, // "Bunker"
        Dominion = 12, // "Dominion of Raiders"
        Defensive5 = 100, // "Battle-Scarred Trooper Station"
        Defensive6 = 101, // "Robot Factory"
        Defensive7 = 102, // "Mutants' Bunker"
        /// <summary>
        /// In each pair, AttackingLocationN is 11 + 2N and DefensiveLocationN is 12 + 2N. For N = 7
        /// that gives 25 and 26, and N = 24 ends the run at 59 and 60. Inside 13 to 60, (value -
        /// 13) % 2 gives the matching RaidLocationKindId number: 0 for Attacking and 1 for
        /// Defensive.
        /// </summary>
        AttackingLocation1 = 13,
        DefensiveLocation1 = 14,
        AttackingLocation2 = 15,
        DefensiveLocation2 = 16,
        AttackingLocation3 = 17,
        DefensiveLocation3 = 18,
        AttackingLocation4 = 19,
        DefensiveLocation4 = 20,
        AttackingLocation5 = 21,
        DefensiveLocation5 = 22,
        AttackingLocation6 = 23,
        DefensiveLocation6 = 24,
        AttackingLocation7 = 25,
        DefensiveLocation7 = 26,
        AttackingLocation8 = 27,
        DefensiveLocation8 = 28,
        AttackingLocation9 = 29,
        DefensiveLocation9 = 30,
        AttackingLocation10 = 31,
        DefensiveLocation10 = 32,
        AttackingLocation11 = 33,
        DefensiveLocation11 = 34,
        AttackingLocation12 = 35,
        DefensiveLocation12 = 36,
        AttackingLocation13 = 37,
        DefensiveLocation13 = 38,
        AttackingLocation14 = 39,
        DefensiveLocation14 = 40,
        AttackingLocation15 = 41,
        DefensiveLocation15 = 42,
        AttackingLocation16 = 43,
        DefensiveLocation16 = 44,
        AttackingLocation17 = 45,
        DefensiveLocation17 = 46,
        AttackingLocation18 = 47,
        DefensiveLocation18 = 48,
        AttackingLocation19 = 49,
        DefensiveLocation19 = 50,
        AttackingLocation20 = 51,
        DefensiveLocation20 = 52,
        AttackingLocation21 = 53,
        DefensiveLocation21 = 54,
        AttackingLocation22 = 55,
        DefensiveLocation22 = 56,
        AttackingLocation23 = 57,
        DefensiveLocation23 = 58,
        AttackingLocation24 = 59,
        DefensiveLocation24 = 60,
    }
}
