/*
 * Technology condition data plus a check run through the user's quest completions.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
    public class QuestCompletionByTechnology
    {
        [JsonAttribute("i")]
        public int SotId;

        [JsonAttribute("l")]
        public int Level;

        public static void TryComplete(UserEditContext user, int typeId, int level)
        {
            user.Quests.TryCompleteQuestCompletions(completion =>
            {
                var byTech = completion.ByTechnology;
                // Only an exact level matches, unlike the building check. A match also requires
                // the technology to be active for the user.
                if (byTech == null || byTech.SotId != typeId || byTech.Level != level)
                    return false;
                return user.Technologies.HasActiveTechnology(typeId, level);
            });
        }
    }
}
