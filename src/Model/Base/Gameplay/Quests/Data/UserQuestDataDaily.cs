/*
 * Daily-quest refresh bookkeeping as plain JSON data with one-letter keys and no logic;
 * UserQuestData.Update replaces the whole object.
 */
using System;
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Data
{
    #region UserQuestDataDaily

    public class UserQuestDataDaily
    {
        [JsonAttribute("r")]
        public DateTime LastRefreshTime;

        [JsonAttribute("n")]
        public int RefreshesNumber;

        [JsonAttribute("z")]
        public int UsedBlackMarketItemResetDailyCount;
    }

    #endregion
}
