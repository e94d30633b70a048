/*
 * Decides whether a battle result is shown by checking both sides for robots, meaning troop types
 * whose group id sorts below Hero. The result's own initial troops must contain robots, and so
 * must the opponent's initial troops or its losses.
 */
using System.Linq;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Troops;

namespace Assets.ViewModel.Base.Common.Misc
{
    public static class BattleResultHelper
    {
        public static bool BattleCanBeShown(BattleResult br)
        {
            var defenderContainsRobots = br.TroopsInitial != null
                                         && !br.TroopsInitial.IsEmpty
                                         && IsContainsRobots(br.TroopsInitial);

            // && binds tighter than ||, so a match in either the opponent's initial troops or its
            // losses is enough.
            var opponentContainsRobots =
                br.OpponentTroopsInitial != null
                && !br.OpponentTroopsInitial.IsEmpty
                && IsContainsRobots(br.OpponentTroopsInitial)
                ||
                br.OpponentTroopsLosses != null
                && !br.OpponentTroopsLosses.IsEmpty
                && IsContainsRobots(br.OpponentTroopsLosses);

            if (!defenderContainsRobots)
            {
                return false;
            }

            return opponentContainsRobots;
        }

        private static bool IsContainsRobots(Troops troops)
        {
            // Only the first pair below Hero is checked, and when none exists the default pair has
            // a count of 0, which gives false.
            return troops.CountByType
                .FirstOrDefault(pair => (int) StaticData.GetObjectType(pair.Key).TroopsInfo.GroupId < (int) TroopsGroupId.Hero)
                .Value > 0;
        }
    }
}
