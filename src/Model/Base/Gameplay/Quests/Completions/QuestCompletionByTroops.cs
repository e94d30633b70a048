/*
 * Troop-count condition data plus a check run through the user's quest completions after troops
 * are built. Unless StrictTypeMatch is set, the regular and gold variants of a type count as the
 * same troop.
 */
using System;
using Assets.Model.Base.Gameplay.Troops;
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
    public class QuestCompletionByTroops
    {
        [JsonAttribute("i")]
        public TroopsTypeId TroopsTypeId;

        [JsonAttribute("r")]
        public long CountRequired;

        [JsonAttribute("b")]
        public long CountBuilt;

        [JsonAttribute("s")]
        public bool StrictTypeMatch;

        [JsonAttribute("d")]
        public DateTime? Deadline;

        public static void TryComplete(UserEditContext user, TroopsTypeId type, long countBuilt)
        {
            user.Quests.TryCompleteQuestCompletions(completion =>
            {
                var byTroops = completion.ByTroops;
                // In non-strict mode both sides are mapped to the gold variant, so built regular
                // troops match a condition stored with either variant.
                if(byTroops == null || GetUnifiedId(byTroops.TroopsTypeId, byTroops.StrictTypeMatch) != GetUnifiedId(type, byTroops.StrictTypeMatch))
                    return false;
                long count;
                // A negative CountBuilt means the live troop total is read instead of adding to
                // the count. Note that the strict branch reads only the given variant.
                if (byTroops.CountBuilt < 0)
                {
                    var troops = user.Troops.Get();
                    if(byTroops.StrictTypeMatch)
                        count = troops.Get(type);
                    else
                        count = troops.Get(type.ToRegular()) + troops.Get(type.ToGold());
                }
                else
                    count = byTroops.CountBuilt += countBuilt;
                return count >= byTroops.CountRequired;
            });
        }

        /// <summary>
        /// Strict mode keeps the exact type. Otherwise the type is mapped to its gold variant.
        /// </summary>
        private static TroopsTypeId GetUnifiedId(TroopsTypeId type, bool strict)
        {
            return strict ? type : type.ToGold();
        }
    }
}
