/*
 * Turns a tournament's bonus scales, which map point thresholds to lists of rewards, into
 * per-reward step chains, and derives from them what the rating and trophy menus show.
 * GetTournamentReward transposes each scale so that the n-th reward at every threshold becomes a
 * step of the n-th item. The step lookups, existence checks and trophy parameter builders then
 * walk those steps in list order against the player's or the alliance's collected points.
 * GetTournamentBonusScale and GetCurrentCollectedPoints both prefer the quest's user-point scales
 * and fall back to TournamentHelper's alliance scales. The selection helpers reduce the chosen
 * menu entries to bonus ids and merge the matching rewards across all scales.
 */
using System;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Base.Forms.Tournaments;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;
using System.Collections.Generic;
using System.Linq;

namespace Assets.ViewModel.Base.Common.Misc
{
    public static class TournamentRewardHelper
    {
        #region Получение текста предупреждения (при условии его наличия)
        /// <summary>
        /// Maps the two contribution tabs to their localization keys. Any other tab leaves the key
        /// empty, and the empty string is returned without calling Localizer.
        /// </summary>
        public static string GetCaption(TournamentRewardContext.Tab tab)
        {
            var caption = string.Empty;

            switch (tab)
            {
                case TournamentRewardContext.Tab.PersonalContribution:
                    caption = "form-globalEvent-personalReward-caption";
                    break;
                case TournamentRewardContext.Tab.AllianceContribution:
                    caption = "form-globalEvent-allianceReward-caption";
                    break;
            }

            return (caption != string.Empty) ? Localizer.Instance.Localize(caption) : caption;
        }

        /// <summary>
        /// Same scheme as GetCaption, but with the description keys; a tab that is not matched
        /// yields an empty string.
        /// </summary>
        public static string GetDescription(TournamentRewardContext.Tab tab)
        {
            var caption = string.Empty;

            switch (tab)
            {
                case TournamentRewardContext.Tab.PersonalContribution:
                    caption = "form-tournament-personalReward-description";
                    break;
                case TournamentRewardContext.Tab.AllianceContribution:
                    caption = "form-tournament-allianceReward-description";
                    break;
            }

            return (caption != string.Empty) ? Localizer.Instance.Localize(caption) : caption;
        }
        #endregion

        #region Сборка награды из моделей локальных и серверных данных.
        /// <summary>
        /// Transposes a scale: every threshold in Items adds one step to each item, and the reward
        /// at position n goes to OptionalItems[n]. Example: Items {100: [A1, B1], 200: [A2, B2]}
        /// gives item 0 the steps (100, A1), (200, A2) and item 1 the steps (100, B1), (200, B2).
        /// Steps keep the enumeration order of Items.
        /// </summary>
        private static TournamentReward GetTournamentReward(BonusScale bonusScale)
        {
            if (bonusScale == null || bonusScale.Values == null)
            {
                // A missing scale yields null, not an empty reward. The private
                // CheckRewardExistance treats that as false and RewardIsEmpty treats it as empty.
                return null;
            }

            var tournamentReward = new TournamentReward { OptionalItems = new List<TournamentReward.Item>() };

            foreach (var scaleBonus in bonusScale.Items)
            {
                var rewards = scaleBonus.Value;
                for (var index = 0; index < rewards.Count; index++)
                {
                    List<TournamentReward.Item.Step> item;

                    // Items are created lazily. A threshold with more rewards than any threshold
                    // before it appends new items, so an item created late has no steps for the
                    // earlier thresholds.
                    if (index < tournamentReward.OptionalItems.Count)
                    {
                        item = tournamentReward.OptionalItems[index].Steps;
                    }
                    else
                    {
                        item = new List<TournamentReward.Item.Step>();
                        tournamentReward.OptionalItems.Add(new TournamentReward.Item { Steps = item });
                    }

                    item.Add(new TournamentReward.Item.Step
                    {
                        Points = scaleBonus.Key,
                        Reward = rewards[index]
                    });
                }
            }

            return tournamentReward;
        }

        /// <summary>
        /// Finds the step being worked toward and the reward already secured. Walking the steps in
        /// order, the first step whose Points exceed the collected points, with the previous step
        /// reached, sets stepIndex to that step and bonus to the previous step's reward. With
        /// thresholds 100, 200, 300: 150 points gives stepIndex 1 and step 0's reward, 50 gives
        /// stepIndex 0 and null, and 350 gives stepIndex 2 and step 2's reward.
        /// </summary>
        public static void GetCurrentRewardItem(TournamentReward.Item tournamentRewardItem, long currectCollectedPoints, out QuestBonuses bonus, out int stepIndex)
        {
            // These defaults are what a null item or an empty step list returns: no bonus and
            // index 0.
            bonus = null;
            stepIndex = 0;

            if (tournamentRewardItem == null || tournamentRewardItem.Steps == null)
            {
                return;
            }

            for (var index = 0; index < tournamentRewardItem.Steps.Count; index++)
            {
                var step = tournamentRewardItem.Steps[index];
                var prevStep = (index == 0) ? null : tournamentRewardItem.Steps[index - 1];
                if (currectCollectedPoints < step.Points)
                {
                    if (prevStep == null || currectCollectedPoints >= prevStep.Points)
                    {
                        bonus = (prevStep != null) ? prevStep.Reward : null;
                        stepIndex = index;

                        return;
                    }
                }

                // Only the last step, once reached, falls through to here. Its reward and index
                // become the result, so a finished chain reports the last index rather than
                // Steps.Count.
                if (index != tournamentRewardItem.Steps.Count - 1 || currectCollectedPoints < step.Points)
                {
                    continue;
                }

                bonus = step.Reward;
                stepIndex = index;
            }
        }

        /// <summary>
        /// Проверка наличия хотя бы одного бонуса.
        /// </summary>
        /// <param name="user">требуется для получения множителя пользователя.</param>
        /// <param name="quest">Текущий турнир.</param>
        /// <param name="questState">Состояние данного турнира у пользователя.</param>
        public static bool CheckRewardExistance(UserReadContext user, Quest quest, QuestState questState, int userCollectedPoints)
        {
            // An empty Completions list returns false before Completions[0] is read.
            if (quest == null || questState == null || questState.Completions == null || questState.Completions.Count == 0 || questState.Completions[0].Tournament == null)
            {
                return false;
            }

            // Only the first completion is consulted, the same one the guard above checked for a
            // tournament.
            const int index = 0;
            var tournament = questState.Completions[index].Tournament;

            // User-point scales are tried first against the passed points. If none matches, the
            // alliance scales are still tried against the alliance's overall points, so progress
            // of either kind can make this true.
            if (quest.TournamentUserPointsBonuses != null)
            {
                foreach (var bonusScale in quest.TournamentUserPointsBonuses)
                {
                    if (bonusScale.GetPrev(userCollectedPoints) != null)
                    {
                        return true;
                    }
                }
            }

            var bonusAlliance = TournamentHelper.GetTournamentAlliancePointsBonuses(user, quest, questState);

            if (bonusAlliance == null)
            {
                return false;
            }

            foreach (var bonusScale in bonusAlliance)
            {
                if (bonusScale.GetPrev(tournament.AllianceOverallPoints) != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Looks only at the first item. Items built by GetTournamentReward share the same
        /// thresholds when every threshold lists the same number of rewards, so in that case the
        /// first item stands for the whole scale.
        /// </summary>
        private static bool CheckRewardExistance(TournamentReward tournamentReward, long currectCollectedPoints)
        {
            if (tournamentReward == null || tournamentReward.OptionalItems == null || tournamentReward.OptionalItems.Count == 0)
            {
                return false;
            }

            return CheckRewardExistance(tournamentReward.OptionalItems[0], currectCollectedPoints);
        }

        /// <summary>
        /// Returns true as soon as one reached step, meaning its Points are at or below the
        /// collected points, has a non-empty reward. With steps 100 (empty) and 200 (gold), 150
        /// points gives false and 200 gives true.
        /// </summary>
        public static bool CheckRewardExistance(TournamentReward.Item tournamentRewardItem, long currectCollectedPoints)
        {
            if (tournamentRewardItem == null || tournamentRewardItem.Steps == null)
            {
                return false;
            }

            foreach (var step in tournamentRewardItem.Steps)
            {
                if (currectCollectedPoints < step.Points || step.Reward.IsEmpty())
                {
                    continue;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when every step in every Item has an empty reward.
        /// </summary>
        private static bool RewardIsEmpty(TournamentReward tournamentReward)
        {
            // A missing reward, or one with no items, counts as empty, so
            // GetTournamentTrophyParams hides such scales.
            if (tournamentReward == null || tournamentReward.OptionalItems == null || tournamentReward.OptionalItems.Count == 0)
            {
                return true;
            }

            foreach (var item in tournamentReward.OptionalItems)
            {
                foreach (var step in item.Steps)
                {
                    if (!step.Reward.IsEmpty())
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Получение текущего трофея для отображения в меню
        /// </summary>
        /// <param name="user">Необходим для отображения списка ресурсов силы.</param>
        /// <param name="tournamentRewardItem">Полный набор наград.</param>
        /// <param name="bonuses">Награды выбранной ветки (бонусной шкалы).</param>
        public static Parameters GetCurrentGeneralInfoTrophy(UserReadContext user, TournamentReward.Item tournamentRewardItem, QuestBonuses bonuses)
        {
            // When no bonuses are passed, the first step that has a reward is shown instead, and
            // the trophy amount is then set to zero.
            if (tournamentRewardItem == null || tournamentRewardItem.Steps == null || tournamentRewardItem.Steps.Count == 0)
            {
                return null;
            }

            // Recorded before bonuses is overwritten, because it decides below whether the amount
            // is zeroed.
            var bonusNotSelected = bonuses == null;

            if (bonusNotSelected)
            {
                var step = tournamentRewardItem.Steps.FirstOrDefault(v => v.Reward != null);

                if (step == null)
                {
                    return null;
                }

                bonuses = step.Reward;
            }

            // Only the first trophy context produced for these bonuses is used.
            var parameters = TrophiesHelper.GetTrophyItemContexts(user, bonuses, new TrophiesHelper.MakerParams { ValueFormatRequired = true }).FirstOrDefault();

            if (parameters == null || !bonusNotSelected)
            {
                return parameters;
            }

            parameters.SetTrophyAmountZero();

            return parameters;
        }

        /// <summary>
        /// Получении списка трофеев для шагов (граф меню рейтинга).
        /// </summary>
        /// <param name="tournamentRewardItem">Полный набор наград.</param>
        /// <param name="userCollectedPoints">количество собранных баллов.</param>
        /// <param name="currentStepIndex">текущий индекс шага.</param>
        /// <param name="bonusCoeff">Коэфициент стата пользователя.</param>
        public static IEnumerable<TournamentTrophyStepContext.Params> GetTrophyStepsParams(TournamentReward.Item tournamentRewardItem, long userCollectedPoints, int currentStepIndex, double bonusCoeff)
        {
            // Returns null only when currentStepIndex equals Steps.Count + 1. Any other index,
            // including Steps.Count, gives a list, which is empty when no step from
            // currentStepIndex on has a non-empty reward.
            if (tournamentRewardItem == null || tournamentRewardItem.Steps == null || currentStepIndex == (tournamentRewardItem.Steps.Count + 1))
            {
                return null;
            }

            List<TournamentTrophyStepContext.Params> steps = new List<TournamentTrophyStepContext.Params>();

            for (var index = 0; index < tournamentRewardItem.Steps.Count; index++)
            {
                // Steps before the current one are not listed, so the graph starts at the step
                // being worked toward.
                if (index < currentStepIndex)
                {
                    continue;
                }

                var step = tournamentRewardItem.Steps[index];
                var prevStep = (index == 0) ? null : tournamentRewardItem.Steps[index - 1];
                var prevPoints = (prevStep != null) ? prevStep.Points : 0;
                // Progress is measured within the step's own range. With a previous threshold of
                // 100, this step at 250 and 180 user points, collected is 80 and required is 150;
                // the first step measures from zero.
                var collectedPoints = userCollectedPoints - prevPoints;
                var requiredPoints = step.Points - prevPoints;
                // Each step shows only what Substract leaves after taking the previous step's
                // reward away from this step's reward. The first step shows its full reward.
                var bonus = (prevStep != null) ? step.Reward.Substract(prevStep.Reward) : step.Reward;

                // Steps that add nothing are dropped, so positions in the returned list do not
                // match step indices.
                if (bonus == null || bonus.IsEmpty())
                {
                    continue;
                }

                // Both point counts are narrowed from long to int here.
                var prm = new TournamentTrophyStepContext.Params
                {
                    Bonuses = bonus,
                    CollectedPoints = (int)collectedPoints,
                    RequiredPoints = (int)requiredPoints,
                    BonusScaleCoef = bonusCoeff,
                    IsCurrentStep = (index == currentStepIndex),
                };

                steps.Add(prm);
            }
            return steps;
        }

        /// <summary>
        /// Получение списка трофеев баллов.
        /// </summary>
        /// <param name="user">Требуется для получения множителя пользователя.</param>
        /// <param name="bonusScales">Шкала бонусов за турнир.</param>
        /// <param name="questState">Состояние данного турнира у пользователя.</param>
        /// <param name="quest">Текущий турнир.</param>
        /// <param name="bonusScaleCoeff">Коэффициент статов пользователя.</param>
        /// <param name="collectedPoints">Собранные баллы.</param>
        public static IEnumerable<TournamentTrophyGroupItemContext.Params> GetTournamentTrophyParams(UserReadContext user, IEnumerable<BonusScale> bonusScales, QuestState questState, Quest quest, double bonusScaleCoeff, long collectedPoints)
        {
            // Uses the same completion guard as CheckRewardExistance. Without a tournament on the
            // first completion the result is null, not an empty list.
            if (bonusScales == null || questState == null || questState.Completions == null || questState.Completions.Count == 0 || questState.Completions[0].Tournament == null)
            {
                return null;
            }

            var parametrsItems = new List<TournamentTrophyGroupItemContext.Params>();

            foreach (var bonusScale in bonusScales)
            {
                // Each scale is run through ScaleBonuses with the coefficient before it is
                // transposed into steps.
                var scaledBonus = bonusScale.ScaleBonuses(bonusScaleCoeff);
                var rewards = GetTournamentReward(scaledBonus);

                // && binds tighter than ||. A completed tournament hides scales with nothing
                // earned, and scales where every step is empty are always hidden.
                if (questState.StateId == QuestStateId.Completed && !CheckRewardExistance(rewards, GetCurrentCollectedPoints(user, quest, questState)) || RewardIsEmpty(rewards))
                {
                    continue;
                }

                // CollectedPoints is the value that was passed in, while the completed-state
                // filter above uses GetCurrentCollectedPoints.
                var item = new TournamentTrophyGroupItemContext.Params
                {
                    Reward = rewards,
                    TournamentState = questState,
                    BonusScaleCoef = bonusScaleCoeff,
                    CollectedPoints = collectedPoints,
                };

                parametrsItems.Add(item);
            }

            return parametrsItems;
        }

        /// <summary>
        /// Проверка существования бонусов и получение их списка.
        /// </summary>
        /// <param name="user">Требуется для получения множителя пользователя.</param>
        /// <param name="questState">Состояние данного турнира у пользователя.</param>
        public static IEnumerable<BonusScale> GetTournamentBonusScale(UserReadContext user, QuestState questState)
        {

            if (questState == null || questState.Completions == null || questState.Completions.Count == 0 || questState.Completions[0].Tournament == null)
            {
                return null;
            }

            // The quest is looked up in the user's quests by the state's QuestId.
            var quest = user.Quests[questState.QuestId];

            if (quest == null)
            {
                return null;
            }

            // The multiplier comes from TournamentHelper and is applied to every scale in the loop
            // below.
            var bonusScaleCoeff = TournamentHelper.GetTournamentMultiplier(user, quest, questState);

            // User-point scales take precedence; the alliance scales are used only when the quest
            // has none.
            var bonuses = quest.TournamentUserPointsBonuses ?? TournamentHelper.GetTournamentAlliancePointsBonuses(user, quest, questState);
            var bonusScales = new List<BonusScale>();

            if (bonuses == null)
            {
                return null;
            }

            foreach (var bonusScale in bonuses)
            {
                var scaledBonus = bonusScale.ScaleBonuses(bonusScaleCoeff);
                var rewards = GetTournamentReward(scaledBonus);

                // After completion, scales with no reached non-empty step are dropped. Unlike
                // GetTournamentTrophyParams, scales whose steps are all empty are kept while the
                // tournament is running.
                if (questState.StateId == QuestStateId.Completed && !CheckRewardExistance(rewards, GetCurrentCollectedPoints(user, quest, questState)))
                {
                    continue;
                }

                // The scaled scale is returned, not the transposed reward, so callers such as
                // GetSelectedTournamentBonuses work on the scaled values.
                bonusScales.Add(scaledBonus);
            }

            return bonusScales;
        }

        /// <summary>
        /// Получение количества собранных баллов в зависимости от типа используемой шкалы бонусов.
        /// </summary>
        /// <param name="user">Требуется для получения множителя пользователя.</param>
        /// <param name="quest">Текущий турнир.</param>
        /// <param name="questState">Состояние данного турнира у пользователя.</param>
        private static long GetCurrentCollectedPoints(UserReadContext user, Quest quest, QuestState questState)
        {
            // Picks the point total that matches the scale kind used by GetTournamentBonusScale.
            // It returns the summed user points when the quest has user-point scales, otherwise
            // the alliance's overall points, or 0 when neither kind of scale exists.
            if (quest == null || questState == null || questState.Completions == null)
            {
                return 0;
            }

            const int index = 0;
            // Only the first completion's tournament is read.
            var tournament = questState.Completions[index].Tournament;

            if (quest.TournamentUserPointsBonuses != null) //баллы пользователя
            {
                    return TournamentHelper.GetTotalCollectedUserPoints(tournament.GatheredUserPoints);
            }

            var bonusAlliance = TournamentHelper.GetTournamentAlliancePointsBonuses(user, quest, questState);

            return bonusAlliance != null ? tournament.AllianceOverallPoints : 0;
        }
        #endregion

        #region Группировка, сум
        /// <summary>
        /// Разделение по ID.
        /// </summary>
        /// <param name="bonuses">бонусы для разделения.</param>
        public static List<int> GetSelectedReward(IEnumerable<TournamentTrophyGroupItemContext> bonuses)
        {
            // Collects the distinct BonusIds in the order they are first seen; an empty input
            // gives an empty list.
            var optionalIds = new List<int>();

            foreach (var optionalBonus in bonuses)
            {
                //если None, метод всех остальных бонусов не имеет смысла. При этом в счет будет не все
                if (!optionalBonus.BonusId.HasValue)
                {
                    // A single entry without an id makes the whole result null, and
                    // GetSelectedTournamentBonuses turns that into a null selection.
                    return null;
                }

                if (!optionalIds.Contains(optionalBonus.BonusId.Value))
                {
                    optionalIds.Add(optionalBonus.BonusId.Value);
                }
            }

            return optionalIds;
        }
        #endregion

        #region Получение информации о шаге (обертка для выведения в локализуемую строку)

        /// <summary>
        /// Проверка статус истории достижений (получены все бонусы, или нет).
        /// </summary>
        /// <param name="steps">Имеющиеся бонусы.</param>
        /// <param name="currPoints">Количество очков игрока.</param>
        public static bool CheckAllStepsComplated(TournamentReward.Item steps, long currPoints)
        {
            // Returns true only once the points reach the last step's threshold. A null item, or
            // one with no steps, counts as not completed.
            if (steps == null)
            {
                return false;
            }

            // The last step is taken in list order, which GetTournamentReward builds from the
            // enumeration order of the scale.
            var lastStep = steps.Steps.LastOrDefault();

            if (lastStep == null)
            {
                return false;
            }

            return currPoints >= lastStep.Points;
        }

        /// <summary>
        /// Получение текущего шага для обработки в лист локализации.
        /// </summary>
        /// <param name="stepIndex">Последний завершенный шаг.</param>
        /// <param name="maxStep">Максимальное количество шагов.</param>
        /// <param name="allStepsCompleted">Статус истории достижений (заполнен, не заполнен).</param>
        public static string GetStepText(int stepIndex, int maxStep, bool allStepsCompleted)
        {
            // stepIndex is zero-based, so it is shown plus one: stepIndex 1 with maxStep 3 fills
            // the localized format with 2 and 3. Once all steps are completed, no text is shown.
            return allStepsCompleted ? string.Empty : string.Format(Localizer.Instance.Localize("form-tournament-reward-currentStep"), stepIndex + 1, maxStep);
        }

        #endregion

        #region Выбор бонуса в меню рейтинга
        /// <summary>
        /// Merges every reward, across all scales and thresholds, whose BonusesId is in
        /// selectedIds. Null inputs give null, but a selection with no matches gives the fresh
        /// empty QuestBonuses, so the two cases stay distinguishable.
        /// </summary>
        public static QuestBonuses GetSelectedTournamentBonuses(IEnumerable<BonusScale> bonuses, List<int> selectedIds)
        {
            if (bonuses == null || selectedIds == null)
            {
                return null;
            }

            var selectedBonus = new QuestBonuses();

            foreach (var bonusScale in bonuses)
            {
                foreach (var scaleBonus in bonusScale.Items)
                {
                    bool IsSelected(QuestBonuses optionalBonus)
                    {
                        return selectedIds.Contains(optionalBonus.BonusesId);
                    }

                    foreach (var optionalBonus in scaleBonus.Value.Where(IsSelected))
                    {
                        // Merge's result is assigned back, so each match accumulates into
                        // selectedBonus.
                        selectedBonus = selectedBonus.Merge(optionalBonus);
                    }
                }
            }

            return selectedBonus;
        }
        #endregion
    }
}
