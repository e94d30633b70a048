using System;
using System.Linq;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Misc;

namespace Assets.Model.Base.Gameplay.Quests.Data
{
    /// <summary>
    /// Quest facts shared by the quest views: titles and steps from the quest texts, icons from the
    /// first completion, deadlines, the daily quest limits, and the lock that keeps one daily
    /// reset from overlapping another.
    /// </summary>
    public static class QuestsHelper
    {
        /// <summary>
        /// Counters above this are shown as "99+".
        /// </summary>
        public const int MaxQuestCounter = 99;

        public enum QuestCounterType
        {
            None = 0,
            Number = 1,
            Overflow = 2
        }

        private static DailyQuestKind? _dailyUpdatingLock;

        #region Daily quests

        /// <summary>
        /// True while a reset of this kind of daily quests is under way.
        /// </summary>
        public static bool CheckDailyQuestsUpdatingLock(DailyQuestKind kind)
        {
            return _dailyUpdatingLock == kind;
        }

        public static void LockDailyUpdating(DailyQuestKind kind)
        {
            _dailyUpdatingLock = kind;
        }

        public static void UnlockDailyUpdating()
        {
            _dailyUpdatingLock = null;
        }

        /// <summary>
        /// The most daily quests of a kind the user can hold at the VIP level, from static data;
        /// levels past the table use its last entry.
        /// </summary>
        public static int GetMaxDailyQuestsByKindAndVip(DailyQuestKind kind, int vipLevel)
        {
            var data = StaticData.Current.DailyQuestData;
            int[] counts;
            if (data == null || data.QuestCountBonusByVipLevel == null
                || !data.QuestCountBonusByVipLevel.TryGetValue(kind, out counts) || counts == null || counts.Length == 0)
                return 0;
            return counts[Math.Max(0, Math.Min(vipLevel, counts.Length - 1))];
        }

        #endregion

        #region Quest states

        /// <summary>
        /// A state the user put aside stays hidden until its HideUntil time.
        /// </summary>
        public static bool IsQuestStateSkipped(QuestState state)
        {
            return state != null && state.HideUntil.HasValue && state.HideUntil.Value > AppModel.ServerTime.UtcNow;
        }

        /// <summary>
        /// Some tutorial (intro) quest is still open.
        /// </summary>
        public static bool CheckOpenedIntroQuests(UserReadContext user)
        {
            return user.Quests.GetTutorialQuests().Any();
        }

        /// <summary>
        /// The fluent quest chain has begun: at least one of its quests is done.
        /// </summary>
        public static bool CheckOpenedFluentQuestQuests(UserReadContext user)
        {
            return user.Quests.CompletedFluentQuests.Any();
        }

        /// <summary>
        /// The object the quest is about: the type of its first building or technology
        /// completion, the stats type of an achievement, else the quest prototype.
        /// </summary>
        public static int GetQuestIconId(QuestState state)
        {
            if (state.Completions != null)
            {
                foreach (var completion in state.Completions)
                {
                    if (completion == null) continue;
                    if (completion.ByBuilding != null) return completion.ByBuilding.SotId;
                    if (completion.ByTechnology != null) return completion.ByTechnology.SotId;
                    if (completion.ByStats != null) return (int)completion.ByStats.StatsTypeId;
                }
            }
            return state.PrototypeId;
        }

        public static int GetAchievementQuestTexture(QuestState state)
        {
            return GetQuestIconId(state);
        }

        #endregion

        #region Texts

        public static string GetQuestTitle(Quest quest, QuestState state, SceneObjectType sceneObjectType)
        {
            return GetQuestTitle(quest, state, sceneObjectType, true);
        }

        /// <summary>
        /// The quest name; with withObjectName its {0} is filled with the name of the object the
        /// quest is about.
        /// </summary>
        public static string GetQuestTitle(Quest quest, QuestState state, SceneObjectType sceneObjectType, bool withObjectName)
        {
            if (quest == null || quest.Name == null) return string.Empty;
            var title = quest.Name.ToString() ?? string.Empty;
            if (!withObjectName || sceneObjectType == null || sceneObjectType.Name == null || !title.Contains("{0}"))
                return title;
            return string.Format(title, sceneObjectType.Name);
        }

        /// <summary>
        /// The quest's steps, one a line; empty when it has none.
        /// </summary>
        public static string GetQuestSteps(Quest quest)
        {
            if (quest == null || quest.TextSteps == null) return string.Empty;
            return string.Join("\n", quest.TextSteps.Where(s => s != null).Select(s => s.ToString()).ToArray());
        }

        /// <summary>
        /// Time left to the quest's deadline, from the user's normalization time; empty without a
        /// deadline.
        /// </summary>
        public static string GetQuerstDurationTimeString(UserReadContext user, QuestState state, DateFormatModes mode)
        {
            if (state == null || !state.TimeDeadline.HasValue) return string.Empty;
            var left = state.TimeDeadline.Value - user.Normalization.Time;
            return FormatHelper.GetDateTimeString(left > TimeSpan.Zero ? left : TimeSpan.Zero, mode);
        }

        public static string GetQuestDeadlineTitle(bool noDeadline)
        {
            return noDeadline
                ? string.Empty
                : Localizer.Instance.Localize("forms-questsForm-questGroup-tempQuest-leftTimeToDeadline");
        }

        public static string GetLocationQuestButtonText(bool completed, bool hasLocations)
        {
            if (completed) return Localizer.Instance.Localize("forms-questInfo-claimReward");
            return hasLocations
                ? Localizer.Instance.Localize("controls-questActionButton-locationQuestAction")
                : Localizer.Instance.Localize("controls-questActionButton-globalMapQuestAction");
        }

        public static QuestCounterType GetQuestCounterType(int amount)
        {
            if (amount <= 0) return QuestCounterType.None;
            return amount > MaxQuestCounter ? QuestCounterType.Overflow : QuestCounterType.Number;
        }

        public static string GetQuestCounterText(int amount)
        {
            switch (GetQuestCounterType(amount))
            {
                case QuestCounterType.None:
                    return string.Empty;
                case QuestCounterType.Overflow:
                    return MaxQuestCounter + "+";
                default:
                    return amount.ToString();
            }
        }

        #endregion
    }
}
