/*
 * Plain JSON holder for a list of completed quest ids under key c, without logic.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Data
{
    #region UserQuestDataFluent

    public class UserQuestDataFluent
    {
        [JsonAttribute("c")]
        public List<int> CompletedQuestIds;
    }

    #endregion
}
