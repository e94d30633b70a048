/*
 * Static helpers that turn a tournament quest, its QuestState and the tournament data of its
 * completion into the values that tournament, global-event and rating forms display: point totals,
 * a display state, multiplier coefficients, localized texts, rating rows and progress checkpoints.
 * GetTournamentInfoDisplayState is the hub: it picks a TournamentMultiplierDisplayState from the
 * quest's alliance bonus setup and the user's alliance status, and the bonus, multiplier and text
 * methods branch on that state. Multipliers come from Scale<long, double> tables, which
 * GetMultiplierAndCollectedPoints selects and GetPointsToBonusCoeff reads as a step function. Many
 * methods index state.Completions[0].Tournament directly, so they expect the first completion to
 * carry tournament data. The two rating-top checks also open message boxes through
 * AppViewModel.Dialogs.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.AllianceMissionForm;
using Assets.ViewModel.Base.Forms.GlobalEvents;
using Assets.ViewModel.Base.Forms.Ratings;
using Assets.ViewModel.Base.Forms.Tournaments;
using Assets.ViewModel.Base.Popups;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Assets.ViewModel.Base.Common.Misc
{
    public static partial class TournamentHelper
    {
        /// <summary>
        /// Palette for tournament icons. GetTournamentIconColorIndex returns the underlying int, so
        /// callers receive the declaration position (Blue 0 through Turquoise 4), and reordering
        /// the members changes every index they get.
        /// </summary>
        private enum TournamentIconColor
        {
            Blue,
            Green,
            Red,
            Violet,
            Turquoise
        }

        /// <summary>
        /// Sums every gathered per-statistic value, floors the total once, and passes it on as the
        /// general total. That total is used only when the quest has no alliance point bonuses.
        /// </summary>
        public static int GetUserPoints(Quest quest, QuestCompletionTournament completion)
        {
            return GetUserPoints(quest, completion, (int)GetTotalCollectedUserPoints(completion.GatheredUserPoints));
        }

        /// <summary>
        /// When the quest defines TournamentAlliancePointsBonuses, the completion's
        /// AllianceUserPoints, cast to int, replaces the given value. Otherwise
        /// generalCollectedPoints passes through unchanged.
        /// </summary>
        public static int GetUserPoints(Quest quest, QuestCompletionTournament completion, int generalCollectedPoints)
        {
            return quest.TournamentAlliancePointsBonuses == null ? generalCollectedPoints : (int)completion.AllianceUserPoints;
        }

        /// <summary>
        /// A null or empty sequence gives 0. Values are summed as doubles and floored only at the
        /// end, so fractions from separate items can add up: 1.6 + 2.7 = 4.3 becomes 4, where
        /// flooring each item would give 3.
        /// </summary>
        public static long GetTotalCollectedUserPoints(IEnumerable<TournamentStatisticsItem> points)
        {
            if (points == null)
            {
                return 0;
            }

            double collectedPointsSum = 0;

            foreach (var point in points)
            {
                collectedPointsSum += point.Value;
            }

            collectedPointsSum = Math.Floor(collectedPointsSum);

            return (long)collectedPointsSum;
        }

        /// <summary>
        /// The type comes only from the first statistics weight, as its StatsType value minus one;
        /// a StatsType whose underlying value is 3 yields 2. A missing or empty weight list returns
        /// -1.
        /// </summary>
        public static int GetTournamentType(Quest quest)
        {
            if (quest.StatisticsWeights == null || quest.StatisticsWeights.Count == 0)
            {
                return -1;
            }

            return (int)quest.StatisticsWeights[0].StatsType - 1;
        }

        /// <summary>
        /// Returns null when the quest, state or completion list is missing. Otherwise it derives
        /// the display state, and the overload below gives the bonus list only to active alliance
        /// members.
        /// </summary>
        public static List<BonusScale> GetTournamentAlliancePointsBonuses(Model.Base.Gameplay.UserReadContext user, Quest quest, QuestState questState)
        {
            if (quest == null || questState == null || questState.Completions == null)
            {
                return null;
            }

            var state = GetTournamentInfoDisplayState(user, quest, questState);
            return GetTournamentAlliancePointsBonuses(quest, state);
        }

        /// <summary>
        /// Only the two active-member states expose the quest's alliance bonus list. NotInAlliance,
        /// TrialPeriod, the joined-after-middle states, PersonalBonuses and None all get null, so
        /// callers must read null as no alliance reward.
        /// </summary>
        public static List<BonusScale> GetTournamentAlliancePointsBonuses(Quest quest, TournamentMultiplierDisplayState state)
        {
            switch (state)
            {
                case TournamentMultiplierDisplayState.IsActiveAllianceMemberWithReward:
                case TournamentMultiplierDisplayState.IsActiveAllianceMemberWithMultiplier:
                    return quest.TournamentAlliancePointsBonuses;
                default:
                    return null;
            }
        }

        /// <summary>
        /// An in-progress tournament is shown as New while no points are gathered and the
        /// normalized current time is at most one day after TimeOpened. For example, a tournament
        /// opened 23 hours ago with zero points reports New, while one opened 25 hours ago reports
        /// InProgress.
        /// </summary>
        public static QuestStateId GetTournamentStateId(Model.Base.Gameplay.UserReadContext user, QuestState state)
        {
            var endDate = state.TimeOpened.AddDays(1.0);

            // The conditions short-circuit left to right, so Completions[0].Tournament is read
            // only for InProgress states still inside the first day. In that case it must be
            // present, because it is indexed without a null check. A null GatheredUserPoints
            // counts as zero points.
            if (state.StateId == QuestStateId.InProgress && endDate >= user.Normalization.Time && GetTotalCollectedUserPoints(state.Completions[0].Tournament.GatheredUserPoints) == 0)
            {
                return QuestStateId.New;
            }

            return state.StateId;
        }

        /// <summary>
        /// Returns an empty string when there is no quest and the quest's outro text when a reward
        /// exists. Otherwise it returns one of two failure texts.
        /// </summary>
        public static string GetAutroTournamentText(bool rewardExistance, Quest quest, double allianceUserPoints, bool allianceBonusesExistence)
        {
            if (quest == null)
            {
                return string.Empty;
            }

            if (rewardExistance)
            {
                return quest.OutroText;
            }

            // The "too low own points" text is chosen only when alliance bonuses exist and
            // allianceUserPoints is at or below UserRequiredPoints. With a requirement of 100, a
            // user with 100 points gets that text and a user with 101 gets the generic failure
            // text. Without alliance bonuses the generic text is always returned.
            var neededPoints = !allianceBonusesExistence ? 0 : quest.UserRequiredPoints;
            return allianceBonusesExistence && allianceUserPoints <= neededPoints ?
                    Model.Base.Common.Localization.Localizer.Instance.Localize("forms-tournament-alliance-unsuccessfullyCompleted-tooLowOwnPoints") :
                    Model.Base.Common.Localization.Localizer.Instance.Localize("forms-tournament-unsuccessfullyCompleted-description");
        }

        /// <summary>
        /// Non-empty only when a reward and a multiplier both exist; any other combination yields
        /// an empty string.
        /// </summary>
        public static string GetRewardMultiplierText(bool rewardExistance, bool multiplierExistance)
        {
            return rewardExistance && multiplierExistance ? Model.Base.Common.Localization.Localizer.Instance.Localize("forms-tournament-rewardMultiplier-completedState-description") : string.Empty;
        }

        /// <summary>
        /// Every state other than Completed, including New, maps to InProgress. Completed splits
        /// into Won or Lost depending only on whether a reward exists.
        /// </summary>
        public static PvpQuestState GetTournamentState(QuestStateId questStateId, bool rewardExistance)
        {
            if (questStateId != QuestStateId.Completed)
            {
                return PvpQuestState.InProgress;
            }

            return rewardExistance ? PvpQuestState.Won : PvpQuestState.Lost;
        }

        /// <summary>
        /// A warning appears for users whose points are collected outside the alliance counter:
        /// trial users, and users in the three joined-after-middle states. PersonalBonuses, None,
        /// both active-member states and NotInAlliance all fall through to an empty string.
        /// </summary>
        public static string GetAdditionalUserWarningText(TournamentMultiplierDisplayState state)
        {
            switch (state)
            {
                case TournamentMultiplierDisplayState.TrialPeriod:
                    return Assets.Model.Base.Common.Localization.Localizer.Instance.Localize("forms-tournament-userOnTrial-warrning-userCollectedPointsOutOfAllianceCounter");
                case TournamentMultiplierDisplayState.NoReward:
                case TournamentMultiplierDisplayState.NoMultiplier:
                case TournamentMultiplierDisplayState.NoRewardAndMultiplier:
                    return Assets.Model.Base.Common.Localization.Localizer.Instance.Localize(TournamentMultiplierDisplayState.NoMultiplier == state ? "forms-tournament-trialEndedAfterMiddle-warrning-userCollectedPointsOutOfAllianceCounter" : "forms-tournament-trialEndedAfterMiddle-warrning-userCollectedPointsOutOfAllianceCounter");
                case TournamentMultiplierDisplayState.PersonalBonuses:
                case TournamentMultiplierDisplayState.None:
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Trial users get one of three texts. A combined "reward and multiplier unavailable" text
        /// is shown when a multiplier exists and the quest also has alliance point bonuses.
        /// NotInAlliance and the three joined-after-middle states each map to a fixed text.
        /// </summary>
        public static string GetMultiplierProgressExplanationText(double currentScaleCoeff, bool multiplierExistence, Quest quest, QuestState questState, TournamentMultiplierDisplayState state)
        {
            switch (state)
            {
                case TournamentMultiplierDisplayState.TrialPeriod:
                    if (multiplierExistence && quest.TournamentAlliancePointsBonuses != null)
                    {
                        return Assets.Model.Base.Common.Localization.Localizer.Instance.Localize("forms-tournament-pointsCoefficient-unavailable-userHasTraineeRank-unavailableRewardAndMultiplier");
                    }

                    return Assets.Model.Base.Common.Localization.Localizer.Instance.Localize(multiplierExistence ? "forms-tournament-pointsCoefficient-unavailable-userHasTraineeRank" : "forms-tournament-pointsCoefficient-unavailable-userHasTraineeRank-noMultiplier");
                case TournamentMultiplierDisplayState.NotInAlliance:
                    return Assets.Model.Base.Common.Localization.Localizer.Instance.Localize("forms-tournament-pointsCoefficient-unavailable-userNotInAlliance");
                case TournamentMultiplierDisplayState.NoReward:
                    return Assets.Model.Base.Common.Localization.Localizer.Instance.Localize("forms-tournament-joinedAllianceAfterTournamentsMiddle-rewardUnavailable");
                case TournamentMultiplierDisplayState.NoMultiplier:
                    return Assets.Model.Base.Common.Localization.Localizer.Instance.Localize("forms-tournament-joinedAllianceAfterTournamentsMiddle-multiplierUnavailable");
                case TournamentMultiplierDisplayState.NoRewardAndMultiplier:
                    return Assets.Model.Base.Common.Localization.Localizer.Instance.Localize("forms-tournament-joinedAllianceAfterTournamentsMiddle-multiplierAndRewardUnavailable");
                default:
                    // This branch covers the active-member states, PersonalBonuses and None. A
                    // matching alliance scale selects the alliance wording while the coefficient
                    // is still at most 1. A coefficient of exactly 1 counts as not yet reached,
                    // and any value above 1 gives the "coefficient reached" text whichever scale
                    // applies.
                    Scale<long, double> bonusesScale = GetAlliancePointsToBonusCoeffScale(quest, questState);

                    if (bonusesScale != null)
                    {
                        return currentScaleCoeff <= 1 ? Assets.Model.Base.Common.Localization.Localizer.Instance.Localize("forms-tournament-pointsAllianceCoefficient-explanation") : Assets.Model.Base.Common.Localization.Localizer.Instance.Localize("forms-tournament-pointsCoefficient-explanation-coeffWasReached");
                    }

                    return currentScaleCoeff <= 1 ? Assets.Model.Base.Common.Localization.Localizer.Instance.Localize("forms-tournament-pointsCoefficient-explanation") : Assets.Model.Base.Common.Localization.Localizer.Instance.Localize("forms-tournament-pointsCoefficient-explanation-coeffWasReached");
            }
        }

        /// <summary>
        /// Requires state.Completions to be non-null and non-empty, because index 0 is read before
        /// any check. The alliance branch also requires user.Alliance. The Tournament property of
        /// that completion is read only when IsUserBeforeTournamentMiddle runs.
        /// </summary>
        public static TournamentMultiplierDisplayState GetTournamentInfoDisplayState(Model.Base.Gameplay.UserReadContext user, Quest quest, QuestState state)
        {
            var hasAllianceRewards = quest.TournamentAlliancePointsBonuses != null;
            // An alliance multiplier counts only when a scale matches the completion's member
            // count and has items. A quest can therefore configure alliance scales and still take
            // the non-alliance branch when none matches.
            var hasAllianceMultiplier = GetAlliancePointsToBonusCoeffScale(quest, state) != null;
            // This is the personal scale. It decides between PersonalBonuses and None only when
            // the quest has no alliance rewards, no matching alliance scale and no
            // TournamentForAlliances flag.
            var multiplier = GetTournamentPointsToBonusCoeff(quest);
            var completion = state.Completions[0].Tournament;

            // Alliance checks run in a fixed order: no alliance, then trial, then joined after
            // the middle, then active. A user in more than one of these cases gets the earliest
            // state.
            if (hasAllianceRewards || hasAllianceMultiplier || quest.TournamentForAlliances)
            {
                if (!user.Alliance.HasAlliance)
                {
                    return TournamentMultiplierDisplayState.NotInAlliance;
                }

                if (user.Alliance.UserIsTrial)
                {
                    return TournamentMultiplierDisplayState.TrialPeriod;
                }

                // IsUserBeforeTournamentMiddle is false when the trial finishes at or after the
                // tournament midpoint. Such users get NoMultiplier when an alliance scale applies
                // and NoReward otherwise. The NoRewardAndMultiplier state is never produced here.
                if (!IsUserBeforeTournamentMiddle(user, completion))
                {
                    return hasAllianceMultiplier ? TournamentMultiplierDisplayState.NoMultiplier : TournamentMultiplierDisplayState.NoReward;
                }

                // An active member gets IsActiveAllianceMemberWithMultiplier when the quest has
                // alliance point bonuses and IsActiveAllianceMemberWithReward otherwise, whether
                // or not an alliance scale matched.
                if (hasAllianceMultiplier)
                {
                    return hasAllianceRewards ? TournamentMultiplierDisplayState.IsActiveAllianceMemberWithMultiplier : TournamentMultiplierDisplayState.IsActiveAllianceMemberWithReward;
                }

                return hasAllianceRewards ? TournamentMultiplierDisplayState.IsActiveAllianceMemberWithMultiplier : TournamentMultiplierDisplayState.IsActiveAllianceMemberWithReward;
            }
            else if (multiplier != null)
            {
                return TournamentMultiplierDisplayState.PersonalBonuses;
            }

            return TournamentMultiplierDisplayState.None;
        }

        /// <summary>
        /// Each known statistic type maps to a button caption key. Types without a case, such as
        /// ExperienceGained, leave msgId empty, so an empty string is returned without calling the
        /// localizer.
        /// </summary>
        public static string GetRequirmentButtonText(TournamentStatsType requirmentType)
        {
            var msgId = string.Empty;

            switch (requirmentType)
            {
                case TournamentStatsType.PvP:
                    msgId = "form-globalEvent-requirment-buttonName-destroyTroops";
                    break;
                case TournamentStatsType.PvE:
                    msgId = "form-globalEvent-requirment-buttonName-pve";
                    break;
                case TournamentStatsType.TroopsTrained:
                    msgId = "form-globalEvent-requirment-buttonName-troopsTrained";
                    break;
                case TournamentStatsType.ResourcesRobbed:
                    msgId = "form-globalEvent-requirment-buttonName-destroyTroops";
                    break;
                case TournamentStatsType.TowerTroopsKilled:
                    msgId = "form-globalEvent-requirment-buttonName-towerTroopsKilled";
                    break;
                case TournamentStatsType.TechnologiesFinished:
                    msgId = "form-globalEvent-requirment-buttonName-technologiesFinished";
                    break;
                case TournamentStatsType.BuildingsFinished:
                    msgId = "form-globalEvent-requirment-buttonName-buildingsFinished";
                    break;
            }

            return msgId != string.Empty ? Model.Base.Common.Localization.Localizer.Instance.Localize(msgId) : string.Empty;
        }

        /// <summary>
        /// This follows the same pattern as the button captions but also covers ExperienceGained.
        /// Any unlisted type yields an empty string.
        /// </summary>
        public static string GetRequirmentName(TournamentStatsType requirmentType)
        {
            var msgId = string.Empty;

            switch (requirmentType)
            {
                case TournamentStatsType.PvP:
                    msgId = "form-globalEvent-requirment-name-destroyTroops";
                    break;
                case TournamentStatsType.PvE:
                    msgId = "form-globalEvent-requirment-name-pve";
                    break;
                case TournamentStatsType.TroopsTrained:
                    msgId = "form-globalEvent-requirment-name-troopsTrained";
                    break;
                case TournamentStatsType.ResourcesRobbed:
                    msgId = "form-globalEvent-requirment-name-resourcesRobbed";
                    break;
                case TournamentStatsType.TowerTroopsKilled:
                    msgId = "form-globalEvent-requirment-name-towerTroopsKilled";
                    break;
                case TournamentStatsType.TechnologiesFinished:
                    msgId = "form-globalEvent-requirment-name-technologiesFinished";
                    break;
                case TournamentStatsType.BuildingsFinished:
                    msgId = "form-globalEvent-requirment-name-buildingsFinished";
                    break;
                case TournamentStatsType.ExperienceGained:
                    msgId = "form-globalEvent-requirment-name-getExperience";
                    break;
            }

            return msgId != string.Empty ? Model.Base.Common.Localization.Localizer.Instance.Localize(msgId) : string.Empty;
        }

        /// <summary>
        /// Unlike most helpers here, this one takes the first completion that has tournament data
        /// rather than index 0. It returns null when completions, that completion, its gathered
        /// points or the quest's weights are missing. The quest looked up from user.Quests is
        /// dereferenced without a null check.
        /// </summary>
        public static IEnumerable<TournamentRequirmentItemContext.Params> GetRequimentsParams(Model.Base.Gameplay.UserReadContext user, QuestState state)
        {
            if (state.Completions == null)
            {
                return null;
            }

            var comletionItem = state.Completions.Find(c => c.Tournament != null);

            if (comletionItem == null || comletionItem.Tournament.GatheredUserPoints == null)
            {
                return null;
            }

            var quest = user.Quests[state.QuestId];

            if (quest.StatisticsWeights == null)
            {
                return null;
            }

            var result = new List<TournamentRequirmentItemContext.Params>();

            // Rows are built one per configured weight, in the weights' order, so statistics the
            // quest does not weight are never shown even if points were gathered for them.
            foreach (var weight in quest.StatisticsWeights)
            {
                var pointsObject = comletionItem.Tournament.GatheredUserPoints.Find(i => i.StatsType == weight.StatsType);
                // A weight with no gathered item counts as 0, and a present value is floored, so
                // 12.9 becomes 12.
                var points = pointsObject == null ? 0 : Math.Floor(pointsObject.Value);

                var parms = new TournamentRequirmentItemContext.Params()
                {
                    StatisticsType = weight.StatsType,
                    CollectedPoints = GetUserPoints(quest, comletionItem.Tournament, (int)points)
                };

                result.Add(parms);
            }

            return result;
        }

        /// <summary>
        /// Returns the neutral 1 when the quest, state or completion list is missing. Otherwise it
        /// derives the display state and passes Completions[0].Tournament on, so only active
        /// members and personal-bonus users get a coefficient other than 1.
        /// </summary>
        public static double GetTournamentMultiplier(Model.Base.Gameplay.UserReadContext user, Quest quest, QuestState questState)
        {
            if (quest == null || questState == null || questState.Completions == null)
            {
                return 1;
            }

            var state = GetTournamentInfoDisplayState(user, quest, questState);
            return GetTournamentMultiplier(quest, questState.Completions[0].Tournament, questState, state);
        }

        /// <summary>
        /// The maximum is taken as the Value of the scale's last item. The matching alliance scale
        /// is checked before the personal scale here, the reverse of
        /// GetMultiplierAndCollectedPoints. Without either scale, or with an empty personal scale,
        /// the result is 1.
        /// </summary>
        public static double GetMaxTournamentMultiplier(Quest quest, QuestState state)
        {
            if (state == null || quest == null)
            {
                return 1;
            }

            var playerPointsToBonusCoeff = GetAlliancePointsToBonusCoeffScale(quest, state);

            if (playerPointsToBonusCoeff != null)
            {
                var pair = playerPointsToBonusCoeff.Items.Last();
                return pair.Value;
            }
            else if (quest.TournamentPointsToBonusCoeff != null && quest.TournamentPointsToBonusCoeff.Items.Count > 0)
            {
                return quest.TournamentPointsToBonusCoeff.Items.Last().Value;
            }

            return 1;
        }

        /// <summary>
        /// Needs quest alliance scales and a first completion with tournament data; otherwise it
        /// returns null. A matched scale with no items is also reported as null, so callers can
        /// treat null as "no alliance multiplier".
        /// </summary>
        public static Scale<long, double> GetAlliancePointsToBonusCoeffScale(Quest quest, QuestState state)
        {
            if (state == null || quest == null || quest.TournamentAlliancePointsToBonusCoeff == null)
            {
                return null;
            }

            if (state.Completions == null || state.Completions.Count == 0 || state.Completions[0].Tournament == null)
            {
                return null;
            }

            var alliancememberCount = state.Completions[0].Tournament.AllianceMembersCount;
            // Picks the first scale, in list order, whose member-count range fits. With ranges
            // 1–10 and 11–30 and 15 members, the second is chosen. A count of 0 skips the
            // lower-bound test, so the first scale whose max is at least 0 wins.
            var playerPointsToBonusCoeff = quest.TournamentAlliancePointsToBonusCoeff.FirstOrDefault(s => (s.AllianceMembersCountMin <= alliancememberCount || alliancememberCount == 0) && !(s.AllianceMembersCountMax < alliancememberCount));

            if (playerPointsToBonusCoeff == null || playerPointsToBonusCoeff.Items == null || playerPointsToBonusCoeff.Items.Count == 0)
            {
                return null;
            }

            return playerPointsToBonusCoeff;
        }

        /// <summary>
        /// Only the two active-member states and PersonalBonuses read a scale. Every other state
        /// returns 1 without touching the completion.
        /// </summary>
        public static double GetTournamentMultiplier(Quest quest, QuestCompletionTournament completion, QuestState questState, TournamentMultiplierDisplayState state)
        {
            switch (state)
            {
                case TournamentMultiplierDisplayState.IsActiveAllianceMemberWithMultiplier:
                case TournamentMultiplierDisplayState.IsActiveAllianceMemberWithReward:
                case TournamentMultiplierDisplayState.PersonalBonuses:
                    Scale<long, double> playerPointsToBonusCoeff;
                    long overallpoints;
                    GetMultiplierAndCollectedPoints(quest, completion, questState, out playerPointsToBonusCoeff, out overallpoints);
                    return GetPointsToBonusCoeff(playerPointsToBonusCoeff, overallpoints);
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Unlike the overload above, this ignores the display state. It returns null instead of 1
        /// when the quest or the first completion's tournament data is missing, which
        /// CheckTournamentBonusCoeffChanges treats as no change.
        /// </summary>
        public static double? GetPointsToBonusCoeff(Model.Base.Gameplay.UserReadContext user, QuestState questState)
        {
            Quest quest = user.Quests[questState.QuestId];

            if (quest == null || questState.Completions == null || questState.Completions.Count == 0 || questState.Completions[0].Tournament == null)
            {
                return null;
            }

            var completion = questState.Completions[0].Tournament;

            Scale<long, double> playerPointsToBonusCoeff;
            long overallpoints;
            GetMultiplierAndCollectedPoints(quest, completion, questState, out playerPointsToBonusCoeff, out overallpoints);
            return GetPointsToBonusCoeff(playerPointsToBonusCoeff, overallpoints);
        }

        /// <summary>
        /// Works as a step function: every item whose key is at or below the points overwrites the
        /// coefficient, so the last qualifying item wins. This is the highest reached threshold
        /// only when items run in ascending key order. With {100: 1.2, 500: 1.5}, 99 points give
        /// 1.0, 300 give 1.2 and 500 give 1.5.
        /// </summary>
        public static double GetPointsToBonusCoeff(Scale<long, double> pointsToBonusCoeffList, long overalCollectedPoints)
        {
            if (pointsToBonusCoeffList == null || pointsToBonusCoeffList.Items == null)
            {
                return 1;
            }

            var coefficient = 1.0;

            foreach (var item in pointsToBonusCoeffList.Items)
            {
                if (overalCollectedPoints >= item.Key)
                {
                    coefficient = item.Value;
                }
            }

            return coefficient;
        }

        /// <summary>
        /// Returns true only when both states yield a coefficient and the two differ after rounding
        /// to three decimals. Missing data on either side gives false.
        /// </summary>
        public static bool CheckTournamentBonusCoeffChanges(Model.Base.Gameplay.UserReadContext user, QuestState questState, QuestState otherQuestState)
        {
            var tournamentCoeff = GetPointsToBonusCoeff(user, questState);

            if (!tournamentCoeff.HasValue)
            {
                return false;
            }

            var otherTournamentCoeff = GetPointsToBonusCoeff(user, otherQuestState);

            if (!otherTournamentCoeff.HasValue)
            {
                return false;
            }

            var points1 = RoundPoints(tournamentCoeff.Value);
            var points2 = RoundPoints(otherTournamentCoeff.Value);

            return points1 != points2;
        }

        /// <summary>
        /// Scaling by 1000 before rounding compares coefficients to three decimals, so 1.2004 and
        /// 1.2 both become 1200 and count as unchanged.
        /// </summary>
        private static int RoundPoints(double val)
        {
            return (int)Math.Round(val * 1000);
        }

        /// <summary>
        /// Both outputs are reset first, so an early return or a quest with no scale leaves null
        /// and 0, which GetPointsToBonusCoeff turns into 1. Each scale is paired with its own
        /// total: the personal scale with OverallPoints, the alliance scale with
        /// AllianceOverallPoints. Swapping the pairing would compare thresholds against the wrong
        /// total.
        /// </summary>
        public static void GetMultiplierAndCollectedPoints(Quest quest, QuestCompletionTournament completion, QuestState state, out Scale<long, double> multilier, out long collectedPoints)
        {
            multilier = null;
            collectedPoints = 0;

            if (quest == null || completion == null)
            {
                return;
            }

            var playerPointsToBonusCoeff = GetTournamentPointsToBonusCoeff(quest);
            var alliancePointsToBonusCoeffScale = GetAlliancePointsToBonusCoeffScale(quest, state);

            // The personal scale takes precedence. The alliance scale is used only when no
            // non-empty personal scale exists.
            if (playerPointsToBonusCoeff != null)
            {
                multilier = playerPointsToBonusCoeff;
                collectedPoints = completion.OverallPoints;
            }
            else if (alliancePointsToBonusCoeffScale != null)
            {
                multilier = alliancePointsToBonusCoeffScale;
                collectedPoints = completion.AllianceOverallPoints;
            }
        }

        /// <summary>
        /// An empty personal scale is reported as null, so GetTournamentInfoDisplayState and the
        /// multiplier selection both treat it as absent.
        /// </summary>
        private static Scale<long, double> GetTournamentPointsToBonusCoeff(Quest quest)
        {
            if (quest == null || quest.TournamentPointsToBonusCoeff == null || quest.TournamentPointsToBonusCoeff.Items == null || quest.TournamentPointsToBonusCoeff.Items.Count == 0)
            {
                return null;
            }

            return quest.TournamentPointsToBonusCoeff;
        }

        /// <summary>
        /// Requires user.GlobalEvents.Tournaments to be non-null, because GetOrderedTournaments
        /// returns null otherwise. The ordered list is built once with ToList, so the total and
        /// completed counts are computed once and shared by every item.
        /// </summary>
        public static IEnumerable<GlobalEventTournamentItemContext> GetTournamentsList(Model.Base.Gameplay.UserReadContext user)
        {
            var tournamentsToShow = GetOrderedTournaments(user).ToList();
            var completedTournamentsAmount = tournamentsToShow.Count(t => t.StateId == QuestStateId.Completed);

            // The projection is lazy. New item contexts are created and Set each time the returned
            // sequence is enumerated, so callers that enumerate twice get two sets of contexts.
            return tournamentsToShow.Select(t =>
            {
                var item = new GlobalEventTournamentItemContext();
                item.Set(user, new GlobalEventSelectorItemContext.Params
                {
                    State = t,
                    UsageType = GlobalEventSelectorItemContext.UsageType.ListItem,
                    Amount = tournamentsToShow.Count,
                    CompletedGlobalEventsCount = completedTournamentsAmount,
                    EventType = GlobalEventsHelper.EventType.Tournament
                });
                return item;
            });
        }

        /// <summary>
        /// Selects the localized format text by completion: the timed-out deadline text for
        /// completed tournaments and the time-left text otherwise.
        /// </summary>
        public static string GetTimeDeadlineText(bool isCompleated)
        {
            var formatStringId = isCompleated ? "forms-questsForm-questItem-failedTemporaryQuest-buttonText-deadLineTimeOut" : "forms-questsForm-questGroup-tempQuest-leftTimeToDeadline";
            return Model.Base.Common.Localization.Localizer.Instance.Localize(formatStringId);
        }

        private static TimeSpan? GetTournamentDeadlineTime(Model.Base.Gameplay.UserReadContext user, QuestState questState)
        {
            // Remaining time is the deadline minus the user's normalized current time. It is
            // negative once the deadline has passed, and null when there is no state.
            return questState == null ? null : questState.TimeDeadline - user.Normalization.Time;
        }

        /// <summary>
        /// Returns an empty string for a missing or completed state, and also when the remaining
        /// time is zero or negative. Otherwise FormatHelper formats the remaining time in
        /// ThreeValues mode.
        /// </summary>
        public static string GetTournamentDuration(Model.Base.Gameplay.UserReadContext user, QuestState questState)
        {
            if (questState == null || questState.StateId == QuestStateId.Completed)
            {
                return string.Empty;
            }

            var deadlineTime = GetTournamentDeadlineTime(user, questState);
            return deadlineTime.HasValue && deadlineTime.Value.TotalSeconds > 0 ? FormatHelper.GetDateTimeString(deadlineTime.Value, DateFormatModes.ThreeValues, false, false, false, true) : string.Empty;
        }

        public static IEnumerable<QuestState> GetOrderedTournaments(Model.Base.Gameplay.UserReadContext user)
        {
            if (user.GlobalEvents.Tournaments == null)
            {
                return null;
            }

            // Tournaments without a deadline are dropped, and the rest are sorted by ascending
            // deadline. The query runs lazily against the current list, and OrderBy keeps equal
            // deadlines in their original order.
            return user.GlobalEvents.Tournaments.Where(t => t.TimeDeadline != null).OrderBy(t => t.TimeDeadline);
        }

        /// <summary>
        /// PvP is red, PvE blue, experience turquoise and tower kills violet. Training, robbing,
        /// buildings and technologies share green, and any unlisted type also falls back to green.
        /// </summary>
        public static int GetTournamentIconColorIndex(TournamentStatsType type)
        {
            switch (type)
            {
                case TournamentStatsType.PvP:
                    return (int)TournamentIconColor.Red;
                case TournamentStatsType.TroopsTrained:
                case TournamentStatsType.ResourcesRobbed:
                case TournamentStatsType.BuildingsFinished:
                case TournamentStatsType.TechnologiesFinished:
                    return (int)TournamentIconColor.Green;
                case TournamentStatsType.PvE:
                    return (int)TournamentIconColor.Blue;
                case TournamentStatsType.ExperienceGained:
                    return (int)TournamentIconColor.Turquoise;
                case TournamentStatsType.TowerTroopsKilled:
                    return (int)TournamentIconColor.Violet;
                default:
                    return (int)TournamentIconColor.Green;
            }
        }

        /// <summary>
        /// Only the statistic types are compared; item values and order are ignored. A null or
        /// empty list on either side returns false, even when both are empty.
        /// </summary>
        private static bool EqualsStatisticItems(List<TournamentStatisticsItem> first, List<TournamentStatisticsItem> second)
        {
            if (first == null || first.Count == 0 || second == null || second.Count == 0)
            {
                return false;
            }

            if (first.Count != second.Count)
            {
                return false;
            }

            for (int itemIndex = 0; itemIndex < first.Count; ++itemIndex)
            {
                if (!CheckStatsType(second, first[itemIndex].StatsType))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Linear search that stops at the first item with the requested type. A null or empty list
        /// gives false.
        /// </summary>
        private static bool CheckStatsType(List<TournamentStatisticsItem> list, TournamentStatsType statsType)
        {
            if (list == null || list.Count == 0)
            {
                return false;
            }

            foreach (var item in list)
            {
                if (item.StatsType == statsType)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first tournament, in list order, that has a completion with tournament data
        /// and whose quest weights include the requested type. Tournaments without completions are
        /// skipped, and the result is null when nothing matches.
        /// </summary>
        public static QuestState GetTournament(Model.Base.Gameplay.UserReadContext user, TournamentStatsType statisticsType)
        {
            if (user.GlobalEvents.Tournaments == null)
            {
                return null;
            }

            foreach (var tournament in user.GlobalEvents.Tournaments)
            {
                if (tournament.Completions == null)
                {
                    continue;
                }

                var completion = tournament.Completions.Find(c => c.Tournament != null);

                if (completion == null)
                {
                    continue;
                }

                // The quest is dereferenced without a null check, so every listed tournament with
                // tournament data must have its quest in user.Quests.
                var quest = user.Quests[tournament.QuestId];

                if (quest.StatisticsWeights != null && quest.StatisticsWeights.Exists(w => w.StatsType == statisticsType))
                {
                    return tournament;
                }
            }

            return null;
        }

        /// <summary>
        /// A linear scan by PrototypeId. A missing global-events object or tournament list gives
        /// false.
        /// </summary>
        public static bool CheckTournamentExistanceByPrototype(Model.Base.Gameplay.UserReadContext user, int prototypeId)
        {
            if (user.GlobalEvents == null || user.GlobalEvents.Tournaments == null)
            {
                return false;
            }

            foreach (var tournament in user.GlobalEvents.Tournaments)
            {
                if (tournament.PrototypeId == prototypeId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rating positions are zero-based, so with topUsersAmount 10, positions 0 to 9 qualify. A
        /// missing completion, a position at or past the limit, or zero points shows the out-of-top
        /// message and returns false.
        /// </summary>
        public static bool CheckUserInRatingTop(QuestCompletionTournament completion, int topUsersAmount)
        {
            if (completion == null || completion.UserRatingPosition >= topUsersAmount || GetTotalCollectedUserPoints(completion.GatheredUserPoints) <= 0)
            {
                AppViewModel.Dialogs.OpenMessageBox(Model.Base.Common.Localization.Localizer.Instance.Localize("forms-GlobalMission-ratingsTab-userOutOfTop"), DialogResult.Ok, true, null, null, null);
                return false;
            }

            // A negative position with points means no bonus-collection participation; that case
            // gets its own message. Only a non-negative in-range position with points returns true
            // without a dialog.
            if (completion.UserRatingPosition >= 0)
            {
                return true;
            }

            AppViewModel.Dialogs.OpenMessageBox(Model.Base.Common.Localization.Localizer.Instance.Localize("forms-GlobalMission-ratingsTab-userDoNotParticipateInBonusCollection"), DialogResult.Ok, true, null, null, null);
            return false;
        }

        /// <summary>
        /// This mirrors the user check, using the alliance position and AllianceOverallPoints in
        /// place of gathered user points. Zero-based positions below topLeaguesAmount qualify, and
        /// negative positions get the non-participation message.
        /// </summary>
        public static bool CheckLeagueInRatingTop(QuestCompletionTournament completion, int topLeaguesAmount)
        {
            if (completion == null || completion.AllianceRatingPosition >= topLeaguesAmount || completion.AllianceOverallPoints <= 0)
            {
                AppViewModel.Dialogs.OpenMessageBox(Model.Base.Common.Localization.Localizer.Instance.Localize("forms-tournamentForm-allianceRatingsTab-leagueOutOfTop"), DialogResult.Ok, true, null, null, null);
                return false;
            }

            if (completion.AllianceRatingPosition >= 0)
            {
                return true;
            }

            AppViewModel.Dialogs.OpenMessageBox(Model.Base.Common.Localization.Localizer.Instance.Localize("forms-tournamentForm-allianceRatingsTab-allianceDoNotParticipateInBonusCollection"), DialogResult.Ok, true, null, null, null);
            return false;
        }

        /// <summary>
        /// The scale's Items must be non-null when leagueBonuses is set. Only the first entry
        /// GetNext returns for the 1-based position is used, and an empty bonus set counts as no
        /// prize.
        /// </summary>
        private static QuestBonuses GetTournamentRatingPrize(BonusScale leagueBonuses, int ratingPosition)
        {
            if (leagueBonuses == null || leagueBonuses.Items.Count == 0)
            {
                return null;
            }

            var bonusesList = leagueBonuses.GetNext(ratingPosition, null);

            if (bonusesList == null || bonusesList.Count == 0)
            {
                return null;
            }

            var bonuses = bonusesList[0];
            return bonuses.IsEmpty() ? null : bonuses;
        }

        /// <summary>
        /// Returns an empty list, never null, when there is no data.
        /// </summary>
        public static IEnumerable<RatingItemContext> GetTournamentRatingList(Model.Base.Gameplay.UserReadContext userCtx, RatingTop ratingTop, BonusScale leagueBonuses)
        {
            var result = new List<RatingItemContext>();

            if (ratingTop == null || ratingTop.Items == null)
            {
                return result;
            }

            var ratingPosition = 0;

            // Items are sorted by points descending and those with zero or negative points are
            // dropped. Places are consecutive and 1-based, so tied entries get distinct places in
            // their original order, because OrderByDescending is stable.
            foreach (var rating in from r in ratingTop.Items.OrderByDescending(r => r.Points) where r.Points > 0 select r)
            {
                var item = new RatingItemContext();
                QuestBonuses bonuses = GetTournamentRatingPrize(leagueBonuses, ratingPosition + 1);
                item.Set(userCtx, rating, ratingPosition + 1, bonuses);
                result.Add(item);
                ratingPosition++;
            }

            return result;
        }

        /// <summary>
        /// An iterator, so even the null check runs only when the caller enumerates. Unlike the
        /// user list, items are not re-sorted; they are taken in the order ratingTop provides.
        /// </summary>
        public static IEnumerable<RatingItemContext> GetTournamentAllianceRatingList(Model.Base.Gameplay.UserReadContext user, RatingTop ratingTop, BonusScale leagueBonuses, string searchText)
        {
            if (ratingTop == null || ratingTop.Items == null)
            {
                yield break;
            }

            var i = 0;

            foreach (var member in ratingTop.Items.Where(m => m.Points > 0))
            {
                // The counter advances before the note and search filter, so filtered rows keep
                // their overall place. If the third alliance does not match the search, the next
                // shown row still reads place 4. Alliances without a note also use up a place.
                i++;
                var note = Assets.Model.Base.AppModel.AllianceNotes[member.EntityId];

                // The && binds tighter than ||, so a row is skipped when its note is missing, or
                // when a search text is set and the name does not contain it. Contains is an
                // ordinal, case-sensitive match.
                if (note == null || !string.IsNullOrEmpty(searchText) && !note.Name.Contains(searchText))
                {
                    continue;
                }

                var item = new RatingItemContext();
                QuestBonuses bonuses = GetTournamentRatingPrize(leagueBonuses, i);
                item.Set(user, member, note, i, member.Points, bonuses);
                yield return item;
            }
        }

        /// <summary>
        /// One row per member of the user's alliance with the member's points in the rating top
        /// (0 when absent); with findMe only the user's own row.
        /// </summary>
        public static IEnumerable<AllianceMissionRatingItemContext> GetAllianceMembersRatingList(Model.Base.Gameplay.UserReadContext user, RatingTop ratingTop, bool findMe)
        {
            // The iterator reads Members and ratingTop only when enumerated. Each member's points
            // come from the first rating item with a matching EntityId, found by a linear scan.
            // Rows follow membership order until SortAllianceRatingMembers reorders them.
            foreach (var member in user.Alliance.Membership.Members)
            {
                if (findMe && member.UserId != user.Id)
                    continue;

                var rating = ratingTop == null || ratingTop.Items == null ? null : ratingTop.Items.FirstOrDefault(i => i.EntityId == member.UserId);
                var item = new AllianceMissionRatingItemContext();
                item.Set(member.UserId, rating == null ? 0 : rating.Points, member.RankId, member.UserId == user.Id);
                yield return item;
            }
        }

        /// <summary>
        /// Sorts the given list in place and returns that same instance; a null list gives null.
        /// List.Sort is not stable, so rows with equal keys may come out in any order.
        /// </summary>
        public static List<AllianceMissionRatingItemContext> SortAllianceRatingMembers(List<AllianceMissionRatingItemContext> items, TournamentAllianceMembersRatingContext.SortType sortType)
        {
            if (items == null)
            {
                return null;
            }

            switch (sortType)
            {
                case TournamentAllianceMembersRatingContext.SortType.Rank:
                    items.Sort((context, itemContext) => context.Rank.CompareTo(itemContext.Rank));
                    break;
                case TournamentAllianceMembersRatingContext.SortType.Name:
                    // Names compare by ordinal character codes, so the order is case-sensitive and
                    // independent of culture.
                    items.Sort((context, itemContext) => string.CompareOrdinal((string)context.Name, (string)itemContext.Name));
                    break;
                case TournamentAllianceMembersRatingContext.SortType.Level:
                    items.Sort((context, itemContext) => -context.Level.CompareTo(itemContext.Level));
                    break;
                case TournamentAllianceMembersRatingContext.SortType.Points:
                    items.Sort((context, itemContext) => itemContext.TotalPoints.CompareTo(context.TotalPoints));
                    break;
            }

            // Indices are rewritten after every sort, including for an unknown sort type that
            // leaves the order unchanged, so each row's index matches its list position.
            for (var i = 0; i < items.Count; i++)
            {
                items[i].SetIndex(i);
            }

            return items;
        }

        /// <summary>
        /// Gives a 1-based place as an invariant-culture string, so position 0 with points reads
        /// "1". A user with no points reads "0" whatever position is stored.
        /// </summary>
        public static string GetUserPlaceInRatingString(QuestCompletionTournament completion)
        {
            var points = GetTotalCollectedUserPoints(completion.GatheredUserPoints);
            return (points <= 0 ? 0 : completion.UserRatingPosition + 1).ToString(CultureInfo.InvariantCulture);
        }

        public static string GetLeaguePlaceInRatingString(QuestCompletionTournament completion)
        {
            // The same rule for the alliance: no overall points reads "0"; otherwise the
            // zero-based position plus one.
            return (completion.AllianceOverallPoints <= 0 ? 0 : completion.AllianceRatingPosition + 1).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// leagueId is 1-based, so league 2 reads list index 1. A null list or an out-of-range id
        /// returns 0. Otherwise the result is the league scale's last key cast to int; keys 1, 3
        /// and 10 give 10. The scale must have at least one item.
        /// </summary>
        public static int GetLeagueTopUsersAmount(List<BonusScale> leaguesRatingsBonuses, int leagueId)
        {
            var index = leagueId - 1;

            if (leaguesRatingsBonuses == null || leaguesRatingsBonuses.Count <= index || index < 0)
            {
                return 0;
            }

            var keys = leaguesRatingsBonuses[index].Items.Keys;
            return (int)keys[keys.Count - 1];
        }

        public static bool IsUserBeforeTournamentMiddle(Model.Base.Gameplay.UserReadContext user, QuestCompletionTournament completion)
        {
            DateTime start = completion.TournamentStartDate;
            DateTime end = completion.TournamentEndDate;
            DateTime middle;
            TimeSpan timeDifference = end - start;
            // The midpoint is the start plus half the span, measured in milliseconds. A 6-day
            // tournament has its midpoint 3 days after the start.
            middle = start.AddMilliseconds(timeDifference.TotalMilliseconds / 2);

            // The comparison is strict, so a trial ending exactly at the midpoint gives false. A
            // null expected trial finish maps to DateTime.MinValue, so users with no trial date
            // always count as before the middle.
            return middle > (user.Alliance.UserTrialFinishExpectedDate ?? DateTime.MinValue);
        }

        /// <summary>
        /// Returns null for a null checkpoint list. Otherwise it returns one item per checkpoint
        /// plus a baseline. Each item is Reached when the current points are at or above its key.
        /// </summary>
        public static IEnumerable<TournamentProgressItemContext.Params> GetProgressItemParamsList(SortedList<long, double> checkpointsValues, long currentPointsValue)
        {
            if (checkpointsValues == null)
            {
                return null;
            }

            // The copy leaves the caller's list unchanged when the baseline is added.
            var sortedList = new SortedList<long, double>(checkpointsValues);
            // A baseline of 0 points with coefficient 1 starts the bar at the neutral multiplier.
            // SortedList.Add throws if key 0 already exists, so the input must not contain a 0
            // checkpoint.
            sortedList.Add(0, 1);

            var paramsList = new List<TournamentProgressItemContext.Params>();
            var count = sortedList.Count;

            for (int i = 0; i < count; ++i)
            {
                var state = currentPointsValue < sortedList.Keys[i] ? ProgressItemState.Unreached : ProgressItemState.Reached;
                var position = ProgressItemPositionType.Middle;

                // The index checks run in order, so with no input checkpoints the lone baseline is
                // marked First, not Last. With {100: 1.2, 500: 1.5} and 300 points, the items are
                // 0 Reached First, 100 Reached Middle and 500 Unreached Last.
                if (i == 0)
                {
                    position = ProgressItemPositionType.First;
                }
                else if (i == count - 1)
                {
                    position = ProgressItemPositionType.Last;
                }

                paramsList.Add(new TournamentProgressItemContext.Params() { RangeValue = sortedList.Values[i] , PointsValue = sortedList.Keys[i], State = state , PositionType = position});
            }

            return paramsList;
        }
    }
}
