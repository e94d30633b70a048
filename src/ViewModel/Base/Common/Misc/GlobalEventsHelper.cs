/*
 * Static helpers that turn a UserReadContext into what the global event forms show: localized
 * texts, remaining times, point progress and lists of item contexts. Texts come from Localizer
 * keys built from a fixed prefix plus a league id or a lowercased enum name. Times subtract
 * user.Normalization.Time from a deadline, and GetDurationString formats the result. The list
 * builders each create item contexts filled with MakeParams, which marks them as list items;
 * GetGlobalEventContextToShow instead builds one sector button item covering all tournaments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Dependencies.Utility;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.GlobalEvents;
using Assets.ViewModel.Base.Forms.Tournaments;

namespace Assets.ViewModel.Base.Common.Misc
{
    /// <summary>
    /// Texts, timers and item lists of the global events (tournaments, alliance missions,
    /// discounts, blue light offers, gifts, the treasure box) and their league lists.
    /// </summary>
    public static class GlobalEventsHelper
    {
        /// <summary>
        /// Passed in the item Params so each item context knows which kind of event it shows.
        /// </summary>
        public enum EventType
        {
            Tournament,
            AllianceMission,
            Discount,
            BlueLight,
            Gift
        }

        /// <summary>
        /// Ordered so that running discounts sort first.
        /// </summary>
        public enum DisacountEventState
        {
            ActiveDiscount,
            Teaser,
            Finished
        }

        /// <summary>
        /// League ids in drop-down order.
        /// </summary>
        private static readonly int[] LeagueIds = { 1, 2, 3, 4, 5 };

        /// <summary>
        /// Builds a new list on every read; entry i is the name of LeagueIds[i], so a drop-down
        /// index maps back through ConvertDropDownIndexIntoRatingId and forward through
        /// GetGlobalMissionLeagueIdInList.
        /// </summary>
        public static SmartIEnumerable<string> LeaguesNames
        {
            get { return new SmartIEnumerable<string>(LeagueIds.Select(GetGlobalMissionLeagueName).ToList()); }
        }

        public static string GetGlobalMissionLeagueName(int leagueId)
        {
            // The key is the league id appended to the prefix, e.g. league 3 gives
            // "forms-tournament-league-3".
            return Localizer.Instance.Localize("forms-tournament-league-" + leagueId);
        }

        /// <summary>
        /// An unknown league falls back to the first entry.
        /// </summary>
        public static int GetGlobalMissionLeagueIdInList(int leagueId)
        {
            // IndexOf gives -1 for an id not in LeagueIds and Max lifts that to 0; e.g. id 4 gives
            // 3, id 9 gives 0.
            return Math.Max(0, Array.IndexOf(LeagueIds, leagueId));
        }

        public static int ConvertDropDownIndexIntoRatingId(int index)
        {
            // The index is clamped to 0..4 before the lookup, so -1 gives league 1 and 7 gives
            // league 5.
            return LeagueIds[Math.Max(0, Math.Min(index, LeagueIds.Length - 1))];
        }

        public static bool CheckIfTreasureBoxCanBeShown(UserReadContext user)
        {
            // Either event is enough for the box to show.
            return user.GlobalEvents.Treasure != null || user.GlobalEvents.GiftDiscount != null;
        }

        public static TimeSpan? GetTreasureBoxOrGiftDiscountTime(UserReadContext user)
        {
            // When both exist, the treasure's deadline is used.
            var state = user.GlobalEvents.Treasure ?? user.GlobalEvents.GiftDiscount;
            // The result is negative once the deadline has passed; GetDurationString then returns
            // an empty string.
            return state == null ? null : state.TimeDeadline - user.Normalization.Time;
        }

        public static TimeSpan? GetMissionTime(UserReadContext user)
        {
            var state = user.GlobalEvents.GlobalMission;
            return state == null ? null : state.TimeDeadline - user.Normalization.Time;
        }

        /// <summary>
        /// Empty for no time or time that has run out.
        /// </summary>
        public static string GetDurationString(TimeSpan? time)
        {
            // A negative span means the deadline is already behind the normalized time.
            if (time == null || time.Value.TotalSeconds < 0)
                return string.Empty;

            return FormatHelper.GetDateTimeString(time.Value, DateFormatModes.ThreeValues, false, false, false, false);
        }

        public static DisacountEventState GetDiscountEventState(UserReadContext user, Discount discount)
        {
            var now = user.Normalization.Time;
            // The start moment itself already counts as active, and so does the expiration moment,
            // because of the <=; only later times are Finished.
            if (now < discount.StartTime)
                return DisacountEventState.Teaser;

            return now <= discount.ExpirationTime ? DisacountEventState.ActiveDiscount : DisacountEventState.Finished;
        }

        public static string GetQuestStateText(QuestStateId stateId)
        {
            // The enum name is lowercased and appended, e.g. Completed gives
            // "forms-globalEvents-questState-completed".
            return Localizer.Instance.Localize("forms-globalEvents-questState-" + stateId.ToString().ToLowerInvariant());
        }

        public static string GetAllianceMissionStateText(AllianceMissionState state)
        {
            return Localizer.Instance.Localize("forms-globalEvents-allianceMissionState-" + state.ToString().ToLowerInvariant());
        }

        public static string GetStartMissionButtonText(QuestStateId stateId, bool rewardExist)
        {
            // A completed quest offers taking the reward if one exists and closing if not; every
            // other state offers starting.
            var key = stateId == QuestStateId.Completed
                ? (rewardExist ? "forms-globalEvents-button-takeReward" : "forms-globalEvents-button-close")
                : "forms-globalEvents-button-start";
            return Localizer.Instance.Localize(key);
        }

        public static string GetBonusName(UserReadContext user, QuestState state)
        {
            // Empty text when the quest is not found or has no bonus name.
            var quest = user.Quests[state.QuestId];
            return quest == null || quest.GlobalMissionBonusName == null ? string.Empty : (string) quest.GlobalMissionBonusName;
        }

        public static string GetBonusDescription(UserReadContext user, QuestState state)
        {
            var quest = user.Quests[state.QuestId];
            return quest == null || quest.GlobalMissionBonusDescription == null ? string.Empty : (string) quest.GlobalMissionBonusDescription;
        }

        public static bool IsRewardReceived(long collectedPoints, long requiredPoints)
        {
            // Reaching the required points exactly already counts as received.
            return collectedPoints >= requiredPoints;
        }

        public static float GetCollectedPointsPercent(long collectedPoints, long requiredPoints)
        {
            // A zero or negative requirement counts as full, which also keeps the division below
            // from dividing by zero.
            if (requiredPoints <= 0)
                return 1f;

            // Clamped to 0..1, e.g. 30 of 120 gives 0.25 and 150 of 120 gives 1.
            return Math.Max(0f, Math.Min(1f, collectedPoints / (float) requiredPoints));
        }

        public static string GetCollectedPointsString(bool isRewardReceived, long collectedPoints, long requiredPoints)
        {
            // Once received only the requirement shows, e.g. "120"; before that, "30/120".
            return isRewardReceived
                ? requiredPoints.ToString()
                : string.Format("{0}/{1}", collectedPoints, requiredPoints);
        }

        public static double GetRangeProgressValue(List<double> thresholds, double value)
        {
            return GetRangeProgress(thresholds, value);
        }

        public static double GetRangeProgressValue(List<long> thresholds, long value)
        {
            // Widens the long thresholds to doubles so both overloads share one computation.
            return GetRangeProgress(thresholds.Select(t => (double) t).ToList(), value);
        }

        /// <summary>
        /// The thresholds sit evenly along the bar, from 0 for the first to 1 for the last; a
        /// value between two of them lies between their positions in proportion.
        /// </summary>
        private static double GetRangeProgress(IList<double> thresholds, double value)
        {
            // The thresholds are read as ascending; a value at or below the first one gives 0.
            if (thresholds == null || thresholds.Count == 0 || value <= thresholds[0])
                return 0;

            var last = thresholds.Count - 1;
            // Past this test value lies strictly below the last threshold, so the loop below stops
            // before i + 1 passes last.
            if (last == 0 || value >= thresholds[last])
                return 1;

            var i = 0;
            // Finds the segment holding value. E.g. thresholds {0, 100, 300} and value 200: i ends
            // at 1, span is 200, part is 0.5, result (1 + 0.5) / 2 = 0.75.
            while (value >= thresholds[i + 1])
                i++;

            var span = thresholds[i + 1] - thresholds[i];
            // Two equal neighbouring thresholds give a zero span; part is then 0 instead of a
            // division by zero.
            var part = span > 0 ? (value - thresholds[i]) / span : 0;
            return (i + part) / last;
        }

        public static IEnumerable<BlueLightItemContext> GetBlueLightStates(UserReadContext user, bool showBankButton, Action expired)
        {
            // One item per blue light state; ToList makes each call return new item contexts.
            return user.Bluelight.States.Select(state =>
            {
                var item = new BlueLightItemContext();
                item.Set(user, MakeParams(EventType.BlueLight));
                item.Set(state.EventId, showBankButton, expired);
                return item;
            }).ToList();
        }

        public static IEnumerable<GiftItemContext> GetGiftsStates(UserReadContext user, Action expired)
        {
            var result = new List<GiftItemContext>();
            // There is at most one gift discount, so the list holds one item or none.
            var state = user.GlobalEvents.GiftDiscount;
            if (state == null)
                return result;

            var item = new GiftItemContext();
            item.Set(user, MakeParams(EventType.Gift));
            item.Set(state, expired);
            result.Add(item);
            return result;
        }

        /// <summary>
        /// Discounts that are running or still to come.
        /// </summary>
        public static List<GlobalEventDiscountItemContext> GetStaticDiscountsList(UserReadContext user, Action reload)
        {
            // Discounts with no Event and finished ones are dropped; teasers stay in the list
            // beside running ones.
            return user.GlobalEvents.StaticDiscounts.GetAll()
                .Where(d => d.Event != null && GetDiscountEventState(user, d) != DisacountEventState.Finished)
                .Select(d =>
                {
                    var item = new GlobalEventDiscountItemContext();
                    var data = MakeParams(EventType.Discount);
                    data.Discount = d;
                    item.Set(user, data);
                    // reload is handed to each item as its OnDurationFinish.
                    item.OnDurationFinish = reload;
                    return item;
                }).ToList();
        }

        public static IEnumerable<GlobalEventAllianceMissionItemContext> GetAllianceMissionsContextList(UserReadContext user)
        {
            // Only missions in progress or completed are listed; missions in any other state are
            // left out.
            return user.Alliance.Missions.GetAllianceMissions()
                .Where(m => m.MissionState == AllianceMissionState.InProgress || m.MissionState == AllianceMissionState.Completed)
                .Select(m =>
                {
                    var item = new GlobalEventAllianceMissionItemContext();
                    var data = MakeParams(EventType.AllianceMission);
                    data.AllianceMissionId = m.Id;
                    item.Set(user, data);
                    return item;
                }).ToList();
        }

        /// <summary>
        /// The sector button shows the first running tournament; null when there is none.
        /// </summary>
        public static GlobalEventSelectorItemContext GetGlobalEventContextToShow(UserReadContext user, Action reload)
        {
            // The button shows the first tournament in TournamentHelper's order, with the total
            // count and the completed count as extra numbers.
            var tournaments = TournamentHelper.GetOrderedTournaments(user).ToList();
            if (tournaments.Count == 0)
                return null;

            var item = new GlobalEventTournamentItemContext();
            item.Set(user, new GlobalEventSelectorItemContext.Params
            {
                State = tournaments[0],
                UsageType = GlobalEventSelectorItemContext.UsageType.SectorButton,
                EventType = EventType.Tournament,
                Amount = tournaments.Count,
                CompletedGlobalEventsCount = tournaments.Count(t => t.StateId == QuestStateId.Completed)
            });
            item.OnDurationFinish = reload;
            return item;
        }

        /// <summary>
        /// Shared base for list items: one event each, of the given type; callers add the
        /// event-specific field.
        /// </summary>
        private static GlobalEventSelectorItemContext.Params MakeParams(EventType type)
        {
            return new GlobalEventSelectorItemContext.Params
            {
                UsageType = GlobalEventSelectorItemContext.UsageType.ListItem,
                EventType = type,
                Amount = 1
            };
        }
    }
}
