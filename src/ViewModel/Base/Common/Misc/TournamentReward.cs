using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using System.Collections.Generic;

namespace Assets.ViewModel.Base.Common.Misc
{
    /// <summary>
    /// Наборы наград по этапам.
    /// </summary>
    public class TournamentReward
    {
        /// <summary>
        /// Необязательные награды.
        /// </summary>
        public List<Item> OptionalItems;

        /// <summary>
        /// Одна из необязятельных наград.
        /// </summary>
        public class Item
        {
            /// <summary>
            /// Этапы.
            /// </summary>
            public List<Step> Steps;

            /// <summary>
            /// Этап.
            /// </summary>
            public class Step
            {
                /// <summary>
                /// Количество баллов.
                /// </summary>
                public long Points;

                /// <summary>
                /// Награда.
                /// </summary>
                public QuestBonuses Reward;
            }
        }
    }
}
