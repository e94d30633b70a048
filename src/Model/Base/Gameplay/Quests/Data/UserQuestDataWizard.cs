/*
 * A new instance starts with an empty, non-null CompletedWizards list, serialized under key l.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Data
{
    #region UserQuestDataWizard

    public class UserQuestDataWizard
    {
        [JsonAttribute("l")]
        public List<int> CompletedWizards = new List<int>();
    }

    #endregion
}
