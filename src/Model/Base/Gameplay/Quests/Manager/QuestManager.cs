using System;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Quests.Events;

namespace Assets.Model.Base.Gameplay.Quests.Manager
{
    public static class QuestManager
    {
        /// <summary>
        /// Filters of quest events by the mission tab the quest belongs to.
        /// </summary>
        public static class EventMask
        {
            /// <summary>
            /// Passes a started quest of the tab: for the global events, the tournaments, the
            /// global missions and the global event gifts.
            /// </summary>
            public static Func<Quest, bool> Normalized_Started(MissionTab tab)
            {
                return quest => tab == MissionTab.GlobalEvents
                    && (quest.CategoryId == QuestCategoryId.Tournament || quest.CategoryId == QuestCategoryId.GlobalMission || quest.CategoryId == QuestCategoryId.GlobalEventGift);
            }
        }
    }
}
