/*
 * Building condition data plus a check run through the user's quest completions after a building
 * reaches a level.
 */
using System.Linq;
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
    public class QuestCompletionByBuilding
    {
        [JsonAttribute("i")]
        public int SotId;

        [JsonAttribute("l")]
        public int Level;

        [JsonAttribute("r")]
        public int CountRequired;

        [JsonAttribute("b")]
        public int CountBuilt;

        public static void TryComplete(UserEditContext user, int sotId, int level)
        {
            user.Quests.TryCompleteQuestCompletions(completion =>
            {
                var byBuilding = completion.ByBuilding;
                // A level at or above the required level matches. For example, a level 5 building
                // counts toward a level 3 condition.
                if(byBuilding == null || byBuilding.SotId != sotId || byBuilding.Level > level)
                    return false;
                int countBuilt;
                // A negative CountBuilt means the buildings already in the sector are counted.
                // Otherwise the stored counter goes up by one per call; for example, 2 becomes 3,
                // which meets a CountRequired of 3.
                if (byBuilding.CountBuilt < 0)
                    countBuilt = user.Sector.GetBuildings(sotId, byBuilding.Level).Count();
                else
                    countBuilt = ++byBuilding.CountBuilt;
                return countBuilt >= byBuilding.CountRequired;
            });
        }
    }
}
