/*
 * Builds the row of trophy choices for a single tournament reward and tracks which bonus is
 * chosen. Set turns each optional reward item into a TournamentTrophyItemContext. When the
 * tournament is completed, it keeps only the items whose reward was reached. Each item calls back
 * into this group: when clicked, it first clears the selection on every item, then reports its
 * BonusId, which the group stores. BonusId is set on its own only when exactly one item remains.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.Questinfo;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
    public class TournamentTrophyGroupItemContext : SimpleContext, ISettableContext2<TournamentTrophyGroupItemContext.Params>
    {
        public readonly Collection<TournamentTrophyItemContext> SelectableTrophyGroups = new Collection<TournamentTrophyItemContext>();

        /// <summary>
        /// BonusId stays null until an item is clicked, unless the list holds exactly one item.
        /// </summary>
        public int? BonusId
        {
            get;
            private set;
        }

        public TournamentTrophyGroupItemContext()
        {
        }

        /// <summary>
        /// Only the first completion entry is checked. The quest must exist in the user's quest
        /// list.
        /// </summary>
        public void Set(UserReadContext user, Params data)
        {
            QuestState tournamentState = data.TournamentState;
            // Only the first completion entry is read, so an empty Completions list returns here
            // before the index is taken.
            if (data.Reward == null || tournamentState == null || tournamentState.Completions == null || tournamentState.Completions.Count == 0 || tournamentState.Completions[0].Tournament == null)
            {
                return;
            }
            Quest quest = user.Quests[data.TournamentState.QuestId];
            if (quest == null)
            {
                return;
            }
            // A Completed state counts as earned. That changes which items are kept and how each
            // item is drawn.
            bool isEarnedTrophy = (tournamentState.StateId == QuestStateId.Completed);
            SelectableTrophyGroups.Set(GetTrophiesGroupsList(user, data.Reward, data.CollectedPoints, isEarnedTrophy, data.BonusScaleCoef));
            // This uses the count after filtering. So three options with only one reached still
            // take that remaining item's BonusId.
            BonusId = ((SelectableTrophyGroups != null && SelectableTrophyGroups.Count == 1) ? new int?(SelectableTrophyGroups[0].BonusId) : null);
        }

        private IEnumerable<TournamentTrophyItemContext> GetTrophiesGroupsList(UserReadContext user, TournamentReward tournamentReward, long collectedPoints, bool isEarnedTrophy, double bonusScaleCoef)
        {
            if (tournamentReward == null)
            {
                return null;
            }
            List<TournamentTrophyItemContext> list = new List<TournamentTrophyItemContext>();
            // i is the total number of optional items and j is the current index. Flags are worked
            // out from the total, not from the filtered count.
            for (int i = tournamentReward.OptionalItems.Count, j = 0; j < i; j++)
            {
                TournamentReward.Item item = tournamentReward.OptionalItems[j];
                // With one item, it is not optional and starts selected. With several, all of them
                // are optional.
                bool isOptionalTrophy = (i != 1);
                // In earned mode, items whose reward was not reached at the collected points are
                // skipped.
                if (isEarnedTrophy && !TournamentRewardHelper.CheckRewardExistance(item, collectedPoints))
                {
                    continue;
                }
                var trophyParams = new TournamentTrophyItemContext.Params
                {
                    TournamentRewardItem = item,
                    CollectedPoints = collectedPoints,
                    IsOptionalTrophy = isOptionalTrophy,
                    IsEarnedTrophy = isEarnedTrophy,
                    BonusScaleCoef = bonusScaleCoef,
                    IsSelected = (i == 1),
                    IsFirstInOptionalGroup = (i > 1 && j < i - 1)
                };
                var context = new TournamentTrophyItemContext(user, trophyParams);
                // Both handlers point back at this group, which is how a click on one item affects
                // the others.
                context.AddOnSelectBonusHandler(OnSelectBonusGroup);
                context.AddOnHighlightHandler(OnHighlightBonusGroup);
                list.Add(context);
            }
            return list;
        }

        private void OnSelectBonusGroup(int id)
        {
            BonusId = id;
        }

        /// <summary>
        /// This clears the selection on every item. The clicked item then marks itself selected
        /// again in its own OnClick.
        /// </summary>
        private void OnHighlightBonusGroup()
        {
            if (SelectableTrophyGroups == null)
            {
                return;
            }
            foreach (TournamentTrophyItemContext selectableTrophyGroup in SelectableTrophyGroups)
            {
                selectableTrophyGroup.UnSelect();
            }
        }

        public class Params
        {
            public TournamentReward Reward;

            public QuestState TournamentState;

            public double BonusScaleCoef;

            public long CollectedPoints;
        }
    }
}
