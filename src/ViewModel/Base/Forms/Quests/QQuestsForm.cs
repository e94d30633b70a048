/*
 * Builds the quest list form: each refresh gets the recommended quest from QuestsFilterHelper,
 * then a flat list of quest item contexts assembled category by category, marks where each group
 * starts and ends, raises OnQuestsLoaded and sets the completed-quest and tutorial flags. The
 * recommended quest id comes back through an out parameter and is used to drop that quest from
 * every category list, so it appears only in RecommendedQuest. One CloseQuestContext, created in
 * OnEnabled and flushed in OnDisabled, is handed to every item built in between. The persisted
 * State carries the scroll-memory flag and scroll position.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Quests
{
    using Model.Base.Gameplay;
    using Model.Base.Gameplay.Quests;
    using Model.Base.Gameplay.Quests.Completions;
    using Model.Base.Gameplay.Quests.Data;
    using Model.Base.Gameplay.Static;
    using Dependencies.Utility;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using Assets.Model.Base.Gameplay.Quests;

    public class QuestsContext : FormContext<QuestsContext.State>
    {
        /// <summary>
        /// Raised after the new list is set and its group flags are computed, but before the scroll
        /// flag and the status flags are updated.
        /// </summary>
        public System.Action OnQuestsLoaded;
        public readonly Collection<QuestItemContext> QuestsCollection = new Collection<QuestItemContext>();
        public readonly QuestItemContext RecommendedQuest = new QuestItemContext();

        /// <summary>
        /// Shared by every item built while the form is enabled; it is null until OnEnabled has
        /// run, and items built then receive null.
        /// </summary>
        private CloseQuestContext _closeQuestsContext;

        /// <summary>
        /// Set to -1 by GetRecommendedQuestParams when no quest is recommended.
        /// </summary>
        private int _recommendedQuestId;

        public readonly IntProperty ScrollPosIndex = new IntProperty();
        public readonly BoolProperty RememberScrollPositionVal = new BoolProperty();
        public readonly BoolProperty HasCompletedQuests = new BoolProperty();
        public readonly BoolProperty RecommendedQuestIsTutorial = new BoolProperty();
        public readonly BoolProperty TutorialCompleted = new BoolProperty();

        public QuestsContext()
        {
        }

        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-questsForm-headerTitle");
        }

        protected override void OnEnabled()
        {       
            // A new instance on each enable, so each enable period gets its own context.
            _closeQuestsContext = new CloseQuestContext();
        }

        protected override void OnDisabled()
        {
            // Pairs with OnEnabled: flushes the context shared by the items of this enable period.
            _closeQuestsContext.Flush();
        }

        protected override void Subscribe(UserReadContext user)
        {   
            this.Subscriber.Enable(user.Quests.QuestStateChanged);
            this.Subscriber.Enable(user.Quests.StatesChanged);  
            
            // Restores the scroll-memory flag from persisted state when there is one.
            if (CurrentState != null)
            {
                RememberScrollPositionVal.Set(CurrentState.RememberScrollPosition);  
            }      
        }     

        protected override void Refresh(UserReadContext user)
        {
            long recommendedQuestPrototypeId; 
            RecommendedQuest.Set(QuestsFilterHelper.GetRecommendedQuestParams(user, out _recommendedQuestId, out recommendedQuestPrototypeId));
            // Only compared against the tutorial bounds below; with no recommended quest the
            // prototype is -1, giving -200001.
            long questPrototypeId = recommendedQuestPrototypeId - 200000L;

            var staticQuestData = StaticData.Current.QuestData;
            QuestsCollection.Set(QuestsFilterHelper.GetSortedQuestsList(user, _closeQuestsContext, _recommendedQuestId));
            // Must run after the collection is set, because it writes group flags onto the new
            // items.
            QuestsFilterHelper.SetQuestListGroupsSeparation(QuestsCollection);

            if (OnQuestsLoaded != null)
            {
                OnQuestsLoaded();
            }
            
            // Called on every refresh, so after the first load both the view flag and the
            // persisted flag are true.
            RememberScrollPosition();

            HasCompletedQuests.Set(QuestsFilterHelper.CheckForCompletedQuests(user));      
            // True only when both bounds exist and the value lies in the inclusive range; e.g. min
            // 10, max 20 and prototype 200015 give 15, so true.
            RecommendedQuestIsTutorial.Set(staticQuestData.TutotialQuestMinPrototypeId != null && questPrototypeId >= staticQuestData.TutotialQuestMinPrototypeId 
                                            && staticQuestData.TutotialQuestMaxPrototypeId != null  && questPrototypeId <= staticQuestData.TutotialQuestMaxPrototypeId);
            var questState = user.Quests.GetStateByPrototype(FluentQuestId.FinishAllTutorial);
            // False both when the FinishAllTutorial quest has no state and when it exists but is
            // not completed.
            TutorialCompleted.Set(questState != null && questState.StateId == QuestStateId.Completed);
        }

        /// <summary>
        /// The view property is always set; the persisted flag only when state exists.
        /// </summary>
        private void RememberScrollPosition()
        {
            this.RememberScrollPositionVal.Set(true);

            if (CurrentState == null) { return; }

            CurrentState.RememberScrollPosition = true;
        }

        public class State
        {
            public bool RememberScrollPosition;

            public Vector3 ScrollPosition;
        }
    }

    /// <summary>
    /// Static builders for the quest list; every category query skips the recommended quest and
    /// most are capped in size.
    /// </summary>
    public static class QuestsFilterHelper
    {
        public struct QuestFilterParams
        {
            public IEnumerable<QuestState> Quests;
            public CloseQuestContext CloseQuestContext;
            public int RecommendedQuestId;
            /// <summary>
            /// Null means the default cap of 4 applied in MakeItemContexts.
            /// </summary>
            public int? Limit;
        }

        /// <summary>
        /// Wraps a single item as a sequence so it can be concatenated in front of another.
        /// </summary>
        private static IEnumerable<T> EnumerateOne<T>(T item)
        {
            yield return item;
        }

        private static bool IsRecommended(QuestState qs, int recommendedQuestId)
        {
            return qs.QuestId == recommendedQuestId;
        }

        /// <summary>
        /// Walks the list once comparing each item's group with the previous one's. The first item
        /// is always FirstInGroup; each later item is FirstInGroup when its group differs, and the
        /// previous item's IsLastIngroup gets the same value; the final item gets LastInGroup. E.g.
        /// groups A, A, B: item 0 first; item 1 not first, item 0 IsLastIngroup false; item 2
        /// first, item 1 IsLastIngroup true, item 2 LastInGroup true. With one item the loop never
        /// runs, so only FirstInGroup is set.
        /// </summary>
        public static void SetQuestListGroupsSeparation(Collection<QuestItemContext> questsList)
        {
            if (questsList.Count == 0)
            {
                return;
            }

            var questItem = questsList[0];
            var firstItemGroup = questItem.CurrentGroup; 
            questItem.FirstInGroup = true;

            for (int i = 1; i < questsList.Count; i++)
            {
                var questItemCurrent = questsList[i];

                questItemCurrent.FirstInGroup = (questItemCurrent.CurrentGroup != firstItemGroup);
                firstItemGroup = questItemCurrent.CurrentGroup;
                
                var questItemPrev = questsList[i-1];
                questItemPrev.IsLastIngroup.Set(questItemCurrent.FirstInGroup);

                if (i == questsList.Count - 1)
                {
                    questItemCurrent.LastInGroup = true; 
                }
            }
        }

        public static SmartIEnumerable<QuestItemContext> GetSortedQuestsList(UserReadContext user, CloseQuestContext closeQuestContext, int recommendedQuestId)
        {
            // The concatenation order is the display order, and group separation relies on items
            // of a group being adjacent.
            var result =
                GetCompletedQuests(user, closeQuestContext, recommendedQuestId)
                    .Concat(GetTutorialQuests(user, closeQuestContext, recommendedQuestId))
                        .Concat(GetTemporaryQuests(user, closeQuestContext, recommendedQuestId))
                            .Concat(GetMilitaryQuests(user, closeQuestContext, recommendedQuestId))
                                .Concat(GetConstructionQuests(user, closeQuestContext, recommendedQuestId))
                                    .Concat(GetScientificQuests(user, closeQuestContext, recommendedQuestId))
                                        .Concat(GetAchievmentQuests(user, closeQuestContext, recommendedQuestId))
                                            .Concat(GetVariaQuests(user, closeQuestContext, recommendedQuestId));

            return new SmartIEnumerable<QuestItemContext>(result);
        }

        private static IEnumerable<QuestItemContext> GetCompletedQuests(UserReadContext user, CloseQuestContext closeQuestContext, int recommendedQuestId)
        {
            // Completed quests other than temporary battle quests, capped at 10 instead of the
            // default 4.
            QuestFilterParams questItem = GetQuestFilterParams(user.Quests.GetCompletedQuests().Where(q => !CheckIsTemporaryBattleQuests(q)), closeQuestContext, recommendedQuestId, 10); 
            return MakeItemContexts(user,  questItem);
        }

        private static IEnumerable<QuestItemContext> GetTutorialQuests(UserReadContext user, CloseQuestContext closeQuestContext, int recommendedQuestId)
        {
            // Four tutorial slots in total; an unfinished FinishAllTutorial quest takes the first
            // slot and leaves three for the rest.
            IEnumerable<QuestItemContext> tutorialFirstQuest = null;
            var questTutorialCout = 4;
            var state = user.Quests.GetStateByPrototype(FluentQuestId.FinishAllTutorial);
            if (state != null && state.StateId != QuestStateId.Completed)
            {
                --questTutorialCout;
                tutorialFirstQuest = EnumerateOne(CreateContext(user, state, closeQuestContext));
            }

            // FinishAllTutorial is excluded here so it is not listed twice.
            var tutorialQuests = user.Quests.GetTutorialQuests()
                                                  .Where(qs => !IsRecommended(qs, recommendedQuestId) && qs.PrototypeId != FluentQuestId.FinishAllTutorial)
                                                  .Take(questTutorialCout)
                                                  .Select(qs => CreateContext(user, qs, closeQuestContext));

            return (tutorialFirstQuest == null ? tutorialQuests : tutorialFirstQuest.Concat(tutorialQuests));
        }

        private static IEnumerable<QuestItemContext> GetAchievmentQuests(UserReadContext user, CloseQuestContext closeQuestContext, int recommendedQuestId)
        {
            // No cap: every achievement quest except the recommended one is listed.
            return user.Quests.GetSortedAchievementQuests().Where(qs => !IsRecommended(qs, recommendedQuestId))
                                               .Select(qs => CreateContext(user, qs, closeQuestContext));
        }

        private static IEnumerable<QuestItemContext> GetVariaQuests(UserReadContext user, CloseQuestContext closeQuestContext, int recommendedQuestId)
        {
            // No cap, and materialized with ToList when called rather than when the result is
            // enumerated.
            return user.Quests.GetVariaQuests().Where(qs => !IsRecommended(qs, recommendedQuestId))
                                               .Select(qs => CreateContext(user, qs, closeQuestContext))
                                               .ToList();
        }

        private static IEnumerable<QuestItemContext> GetMilitaryQuests(UserReadContext user, CloseQuestContext closeQuestContext, int recommendedQuestId)
        {
            IEnumerable<QuestState> quest;
            if (Model.Base.AppModel.Settings.Features.StoryRaidsEnabled)
            {
                // With story raids enabled, opened story quests come first and Union drops repeats
                // before the default cap of 4 is applied.
                var enumerable = user.Quests.GetOpenedStoryQuests().Union(user.Quests.GetSortedMilitaryQuests());
                quest = enumerable;
            }
            else
            {
                quest = user.Quests.GetSortedMilitaryQuests();
            }
            var questItem = GetQuestFilterParams(quest, closeQuestContext, recommendedQuestId); 
            return MakeItemContexts(user, questItem);
        }

        private static IEnumerable<QuestItemContext> GetScientificQuests(UserReadContext user, CloseQuestContext closeQuestContext, int recommendedQuestId)
        {
            QuestFilterParams questItem = GetQuestFilterParams(user.Quests.GetResearchQuests(),  closeQuestContext,  recommendedQuestId);
            return MakeItemContexts(user,  questItem);
        }

        private static IEnumerable<QuestItemContext> GetConstructionQuests(UserReadContext user, CloseQuestContext closeQuestContext, int recommendedQuestId)
        {
            QuestFilterParams questItem = GetQuestFilterParams(user.Quests.GetConstructionQuests(), closeQuestContext, recommendedQuestId);
            return MakeItemContexts(user,  questItem);
        }

        private static IEnumerable<QuestItemContext> GetTemporaryQuests(UserReadContext user, CloseQuestContext closeQuestContext, int recommendedQuestId)
        {
            // Battle quests are left out here; they are reachable through
            // GetTemporaryBattleQuestsContexts.
            var temporaryQuests = user.Quests.GetTemporaryQuests(false).Where(q => !CheckIsBattleQuest(q));

            var questItem = GetQuestFilterParams(temporaryQuests, closeQuestContext, recommendedQuestId);
            return MakeItemContexts(user, questItem);
        }

        public static IEnumerable<QuestState> GetTemporaryBattleQuests(UserReadContext user)
        {
            return  user.Quests.GetTemporaryQuests(true).Where(CheckIsBattleQuest);
        }

        public static bool CheckIsTemporaryBattleQuests(QuestState state)
        {
            // A battle quest that also has a deadline; such quests are kept out of the completed
            // list and the completed flag.
            return state.TimeDeadline.HasValue && CheckIsBattleQuest(state);
        }
        
        /// <summary>
        /// Looks only at the first completion: true when it is by battle, has a raid location, or
        /// is a server completion for capturing a mine or collecting resources from one. A null
        /// state or null completions give false.
        /// </summary>
        public static bool CheckIsBattleQuest(QuestState state)
        {
            if (state == null) { return false; }
            if (state.Completions == null) { return false;}
            if (state.Completions[0].ByBattle != null) { return true; }
            if (state.Completions[0].RaidLocation != null) { return true; }
            if (state.Completions[0].ByServer != null && (state.Completions[0].ByServer.Code == QuestCompletionByServerCode.CaptureMine || state.Completions[0].ByServer.Code == QuestCompletionByServerCode.CollectResourcesFromMine))
                return true;
            return false;
        }

        
        /// <summary>
        /// Same exclusion of the recommended quest and default cap of 4 as the category lists.
        /// </summary>
        public static IEnumerable<QuestItemContext> GetTemporaryBattleQuestsContexts(UserReadContext user, CloseQuestContext closeQuestContext, int recommendedQuestId)
        {
            var item = GetQuestFilterParams(GetTemporaryBattleQuests(user), closeQuestContext, recommendedQuestId);
            return MakeItemContexts(user,  item);
        }

        private static QuestFilterParams GetQuestFilterParams(IEnumerable<QuestState> quests, CloseQuestContext closeQuestContext, int recommendedQuestId, int? limit = null)
        {
            return new QuestFilterParams {Quests = quests, CloseQuestContext = closeQuestContext, RecommendedQuestId = recommendedQuestId, Limit = limit};
        }

        private static QuestItemContext CreateContext(UserReadContext user, QuestState state, CloseQuestContext closeQuestContext)
        {
            // The Quest is looked up by id only to work out the item's group.
            Quest _Quest = user.Quests[state.QuestId];

            var questItem = new QuestItemContext();
          
            questItem.Set(new QuestItemContext.Params
            {
                CloseQuestContext = closeQuestContext,
                State = UserRef.Make(user, state),
                Group = QuestItemHelper.GetQuestGroup(state, _Quest),
                IsRecommended = false,
            });

            return questItem;
        }

        private static IEnumerable<QuestItemContext> MakeItemContexts(UserReadContext user, QuestFilterParams itemParam)
        {
            // The recommended quest is removed before Take, so it does not use up a slot.
            return itemParam.Quests.Where(qs => !IsRecommended(qs, itemParam.RecommendedQuestId))
                                   .Take(itemParam.Limit ?? 4).Select(state => CreateContext(user, state, itemParam.CloseQuestContext));
        }

        public static QuestItemContext.Params GetRecommendedQuestParams(UserReadContext user, out int recommendedQuestId, out long prototype)
        {
            // Both outs stay -1 and empty Params are returned when nothing is recommended.
            recommendedQuestId = -1;
            prototype = -1;
            var qs = user.Quests.GetRecommendedQuest();

            if (qs == null)
            {
                return new QuestItemContext.Params();
            }
        
            recommendedQuestId = qs.QuestId;
            prototype = qs.PrototypeId;
            return new QuestItemContext.Params
                   {
                        State = UserRef.Make(user, qs), 
                        Group = QuestItemHelper.QuestGroup.Recommended,
                        IsFirstInGroup = true,
                        IsRecommended = true,
                   };
        }
        
        public static bool CheckForCompletedQuests(UserReadContext user)
        {
            // Uses the same filter as GetCompletedQuests, so the flag is true exactly when the
            // completed group would have at least one item.
            return user.Quests.GetCompletedQuests().FirstOrDefault(q => !CheckIsTemporaryBattleQuests(q)) != null;
        }

    }
}
