/*
 * Maps each raid location type to an integer sprite index, with several types sharing one index
 * and any type not listed falling back to 0. The number in an enum name does not predict the
 * result: AttackingLocation6 and DefensiveLocation6 give 1 together with RaidersCamp, while
 * AttackingLocation1 gives 19.
 */
using Assets.Model.Base.Gameplay.Raids.Data;
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Map.Raids
{
    public class NordsGlobalMapUtils
    {
        /// <summary>
        /// Returns a value from 1 to 21 for every listed type. Each AttackingLocationN and
        /// DefensiveLocationN pair with the same N lands on the same index, so a new pair needs
        /// both cases added together.
        /// </summary>
        public static int GetSpriteId(RaidLocationTypeId id)
        {
            switch (id)
            {
                // Stacked cases let a named location and its attacking and defensive variants
                // share one index. For example, RaidersCamp, AttackingLocation6 and
                // DefensiveLocation6 all return 1.
                case RaidLocationTypeId.RaidersCamp:
                case RaidLocationTypeId.AttackingLocation6:
                case RaidLocationTypeId.DefensiveLocation6:
                    return 1;
                case RaidLocationTypeId.AbandonedBase:
                case RaidLocationTypeId.AttackingLocation3:
                case RaidLocationTypeId.DefensiveLocation3:
                    return 2;
                case RaidLocationTypeId.RuinsOfMetropolis:
                    return 3;
                case RaidLocationTypeId.MutantsLair:
                    return 4;
                case RaidLocationTypeId.TrackingStation:
                case RaidLocationTypeId.AttackingLocation15:
                case RaidLocationTypeId.DefensiveLocation15:
                    return 5;
                case RaidLocationTypeId.ShipSkeleton:
                    return 6;
                case RaidLocationTypeId.OilDerrick:
                case RaidLocationTypeId.AttackingLocation2:
                case RaidLocationTypeId.DefensiveLocation2:
                case RaidLocationTypeId.AttackingLocation19:
                case RaidLocationTypeId.DefensiveLocation19:
                    return 7;
                case RaidLocationTypeId.SecretBunker:
                    return 8;
                case RaidLocationTypeId.RefugeeCamp:
                case RaidLocationTypeId.AttackingLocation8:
                case RaidLocationTypeId.DefensiveLocation8:
                case RaidLocationTypeId.AttackingLocation16:
                case RaidLocationTypeId.DefensiveLocation16:
                    return 9;
                case RaidLocationTypeId.Settlement:
                case RaidLocationTypeId.AttackingLocation9:
                case RaidLocationTypeId.DefensiveLocation9:
                    return 10;
                case RaidLocationTypeId.Bunker:
                case RaidLocationTypeId.AttackingLocation12:
                case RaidLocationTypeId.DefensiveLocation12:
                case RaidLocationTypeId.AttackingLocation17:
                case RaidLocationTypeId.DefensiveLocation17:
                    return 11;
                case RaidLocationTypeId.Dominion:
                case RaidLocationTypeId.AttackingLocation13:
                case RaidLocationTypeId.DefensiveLocation13:
                    return 12;
                // From index 13 on, no plain named location takes part. Defensive5, Defensive6 and
                // Defensive7 join the groups for 13, 14 and 15, and they are separate values from
                // DefensiveLocation5, which returns 15.
                case RaidLocationTypeId.AttackingLocation7:
                case RaidLocationTypeId.DefensiveLocation7:
                case RaidLocationTypeId.AttackingLocation21:
                case RaidLocationTypeId.DefensiveLocation21:
                case RaidLocationTypeId.Defensive5:
                    return 13;
                case RaidLocationTypeId.AttackingLocation20:
                case RaidLocationTypeId.DefensiveLocation20:
                case RaidLocationTypeId.Defensive6:
                    return 14;
                case RaidLocationTypeId.AttackingLocation5:
                case RaidLocationTypeId.DefensiveLocation5:
                case RaidLocationTypeId.Defensive7:
                    return 15;
                case RaidLocationTypeId.AttackingLocation11:
                case RaidLocationTypeId.DefensiveLocation11:
                case RaidLocationTypeId.AttackingLocation14:
                case RaidLocationTypeId.DefensiveLocation14:
                case RaidLocationTypeId.AttackingLocation23:
                case RaidLocationTypeId.DefensiveLocation23:
                    return 16;
                case RaidLocationTypeId.AttackingLocation24:
                case RaidLocationTypeId.DefensiveLocation24:
                    return 17;
                case RaidLocationTypeId.AttackingLocation18:
                case RaidLocationTypeId.DefensiveLocation18:
                    return 18;
                case RaidLocationTypeId.AttackingLocation1:
                case RaidLocationTypeId.DefensiveLocation1:
                case RaidLocationTypeId.AttackingLocation22:
                case RaidLocationTypeId.DefensiveLocation22:
                    return 19;
                case RaidLocationTypeId.AttackingLocation10:
                case RaidLocationTypeId.DefensiveLocation10:
                    return 20;
                case RaidLocationTypeId.AttackingLocation4:
                case RaidLocationTypeId.DefensiveLocation4:
                    return 21;
            }
            // Reached by any enum value that has no case above, so callers receive 0 rather than
            // an exception.
            return 0;
        }
    }
}
