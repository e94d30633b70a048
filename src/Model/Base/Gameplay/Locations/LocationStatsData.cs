using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Troops;
using Json;

namespace Assets.Model.Base.Gameplay.Locations {
    public class LocationStatsData {
        [Json("b")] public int BattlesCount;
        [Json("s")] public Dictionary<long, UserStats> UserStatsById;
        [Json("a")] public double AntigenGained;
        [Json("t")] public double AntigenSent;
        [Json("r")] public double AntigenReceived;
        [Json("x")] public double AntigenSpent;
        [Json("p")] public double AntigenReceivedPenalty;
        [Json("m")] public Troops.Troops TroopsMutated;
        [Json("l")] public Losses LossesFromTowerGuard;

        public class UserStats {
            [Json("b")] public int BattlesCount;
            [Json("o")] public int OccupationCount;
            [Json("so")] public int OccupationSuccessfullCount;
            [Json("i")] public int IntelligenceCount;
            [Json("si")] public int IntelligenceSuccessfullCount;
            [Json("d")] public int DefenseCount;
            [Json("sd")] public int DefenseSuccessfullCount;
            [Json("ta")] public Losses AttackLosses;
            [Json("tl")] public Losses DefenseLosses;

            [Json("c")] public int CollectionsCount;
            [Json("r")] public double CollectedResources;

            [Json("a")] public List<int> ArtifactsIssued;
        }

        public class Losses {
            [Json("p")] public double Percents;
            [Json("l")] public Troops.Troops Troops;
        }
    }
}
