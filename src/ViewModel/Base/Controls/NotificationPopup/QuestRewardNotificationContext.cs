/*
 * Builds the reward list and description text shown in the popup for reward-type notifications.
 * Set picks a reward source by notification type: a session chest prize, the current
 * loyalty-program prize, a static bonus pack, a tournament reward, a virality achievement reward,
 * an alliance achievement bonus, or, by default, a quest's earned bonuses. It turns that source
 * into trophy item parameters through TrophiesHelper before filling QuestRewardsList. The private
 * helpers each resolve one of those sources from user state and static data, and several return
 * null when a lookup fails.
 */
using System.Collections.Generic;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Achievements;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Base.Forms.Questinfo;

namespace Assets.ViewModel.Base.Controls.NotificationPopup
{
	public class QuestRewardNotificationContext : SimpleContext
	{
		protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public readonly Collection<TrophyItemMiniContext> QuestRewardsList = new Collection<TrophyItemMiniContext>();

		public readonly StringProperty DescriptionText = new StringProperty();

		public void Set(UserReadContext user, Notification notification)
		{
			// A null notification leaves both the list and the text unchanged.
			if (notification == null)
			{
				return;
			}
			switch (notification.TypeId)
			{
			case UiNotificationTypeId.SessionChestReceived:
			{
				TrophiesHelper.MakerParams args = default(TrophiesHelper.MakerParams);
				QuestRewardsList.Set(user, TrophiesHelper.GetTrophyItemContexts(user, notification.Prize, args));
				break;
			}
			case UiNotificationTypeId.LoyalityPrizeObtained:
			{
				TrophiesHelper.MakerParams args = default(TrophiesHelper.MakerParams);
				// The prize comes from the user's current loyalty program rather than from the
				// notification itself.
				QuestRewardsList.Set(user, TrophiesHelper.GetTrophyItemContexts(user, DailyLoyaltyHelper.GetCurrentLoyaltyProgramPrize(user), args));
				// An empty message falls back to a localized text, and the current loyalty day is
				// the format argument, so a text "Day {0}" on day 3 becomes "Day 3". This case
				// returns instead of breaking so the raw message below does not overwrite the
				// formatted text.
				string messageString = string.IsNullOrEmpty(notification.Message) ? Localizer.Instance.Localize("ui-notification-dailyLoyaltyProgramRewardReceived") : notification.Message;
				DescriptionText.SetWithFormat(messageString, user.LoyalityProgram.CurrentDay);
				return;
			}
			case UiNotificationTypeId.ItemActivated:
			{
				// Here ObjectId holds the bonus pack item id, narrowed to int.
				QuestRewardsList.Set(user, GetStaticBonusPrize(user, (int)notification.ObjectId));
				break;
			}
			case UiNotificationTypeId.TournamentAwardReceived:
			{
				QuestRewardsList.Set(user, GetTournamentReward(user, notification));
				break;
			}
			case UiNotificationTypeId.ViralityRewardReceived:
			{
				QuestRewardsList.Set(user, GetViralityAchievementReward(user, notification));
				break;
			}
			case UiNotificationTypeId.AllianceAchievementBonusReceived:
			{
				QuestRewardsList.Set(user, GetAllianceAchievementReward(user, notification));
				break;
			}
			default:
			{
				// Every other type is handled as a quest notification, and the cast requires a
				// notification carrying a QuestState reference.
				Notification<QuestState> questNotification = (Notification<QuestState>)notification;
				UserRef<QuestState> questRef = questNotification.Object;
				QuestState questState = questRef.Get(user);
				SetQuestRewardInfo(user, questState, notification.SelectedBonuses);
				break;
			}
			}
			// Runs after every case except the loyalty one, so DescriptionText shows the
			// notification's own message.
			DescriptionText.Set(notification.Message);
		}

		private void SetQuestRewardInfo(UserReadContext user, QuestState questState, List<int> selectableBonuses)
		{
			// Each early return leaves QuestRewardsList holding whatever it held before.
			if (questState == null)
			{
				return;
			}
			Quest quest = user.Quests[questState.QuestId];
			if (quest == null)
			{
				return;
			}
			// The notification's SelectedBonuses chooses among the quest's selectable bonuses when
			// the earned set is computed.
			QuestBonuses earnedBonuses = user.Quests.GetEarnedBonuses(quest, questState, selectableBonuses);
			if (earnedBonuses == null)
			{
				return;
			}
			TrophiesHelper.MakerParams args = default(TrophiesHelper.MakerParams);
			QuestRewardsList.Set(user, TrophiesHelper.GetTrophyItemContexts(user, earnedBonuses, args));
		}

		private static IEnumerable<Trophies.Parameters> GetStaticBonusPrize(UserReadContext user, int itemId)
		{
			UserPrize value;
			// The item id keys the black market's static bonus packs. A miss is logged, and value
			// stays at its default.
			if (!StaticData.Current.BlackMarketData.StaticBonusPacks.TryGetValue(itemId, out value))
			{
				Log.Warn("No such bonus pack");
			}
			TrophiesHelper.MakerParams args = default(TrophiesHelper.MakerParams);
			return TrophiesHelper.GetTrophyItemContexts(user, value, args);
		}

		private static IEnumerable<Trophies.Parameters> GetTournamentReward(UserReadContext user, Notification notification)
		{
			Notification<QuestState> questNotification = (Notification<QuestState>)notification;
			// A notification with an empty quest reference yields null instead of a reward list.
			if (questNotification == null || questNotification.Object.IsNull)
			{
				return null;
			}
			QuestState questState = questNotification.Object.Get(user);
			// The tournament's full bonus scale for this quest state is narrowed to the bonuses
			// recorded on the notification.
			IEnumerable<BonusScale> tournamentBonusScale = TournamentRewardHelper.GetTournamentBonusScale(user, questState);
			QuestBonuses selectedTournamentBonuses = TournamentRewardHelper.GetSelectedTournamentBonuses(tournamentBonusScale, notification.SelectedBonuses);
			TrophiesHelper.MakerParams args = default(TrophiesHelper.MakerParams);
			return TrophiesHelper.GetTrophyItemContexts(user, selectedTournamentBonuses, args);
		}

		private static IEnumerable<Trophies.Parameters> GetViralityAchievementReward(UserReadContext user, Notification notification)
		{
			if (notification == null)
			{
				return null;
			}
			// ObjectId is narrowed to int and read as the achievement type whose previous reward
			// is shown.
			return ViralityHelper.GetPreviousAchievementReward(user, (AchievementTypeId)(int)notification.ObjectId);
		}

		private static IEnumerable<Trophies.Parameters> GetAllianceAchievementReward(UserReadContext user, Notification notification)
		{
			if (notification == null)
			{
				return null;
			}
			AllianceAchievementTypeId typeId = notification.AllianceAchievementTypeId;
			// Finds the user's progress for the notified alliance achievement type. Without it, or
			// without the static achievement type below, there is nothing to show.
			AllianceAchievementUserInfo allianceAchievementUserInfo = System.Linq.Enumerable.FirstOrDefault(user.Stats.AllianceAchievements, (AllianceAchievementUserInfo a) => a.TypeId == typeId);
			if (allianceAchievementUserInfo == null)
			{
				return null;
			}
			AllianceAchievementType achievementType = StaticData.Current.AllianceData.GetAchievementType(notification.AllianceAchievementTypeId);
			if (achievementType == null)
			{
				return null;
			}
			int bestLevel = 0;
			AlianceAchievementBonusInfo alianceAchievementBonusInfo = null;
			// Picks the highest applied level that grants a user bonus; for applied levels 1, 3
			// and 2 with bonuses, level 3 wins. Level 0 or below never qualifies because bestLevel
			// starts at 0.
			foreach (KeyValuePair<int, AllianceAchievementUserLevelInfo> levelsInfo in allianceAchievementUserInfo.LevelsInfo)
			{
				int level = levelsInfo.Key;
				AllianceAchievementUserLevelInfo userLevelInfo = levelsInfo.Value;
				if (userLevelInfo.BonusState != AllianceAchievementBonusState.Applied)
				{
					continue;
				}
				AllianceAchievementLevelInfo levelInfo = achievementType.GetLevelInfo<AllianceAchievementLevelInfo>(level);
				if (!levelInfo.BonusInfo.HasUserBonus())
				{
					continue;
				}
				if (level <= bestLevel)
				{
					continue;
				}
				bestLevel = level;
				alianceAchievementBonusInfo = levelInfo.BonusInfo;
			}
			// If no applied level has a user bonus, alianceAchievementBonusInfo is still null when
			// passed on.
			TrophiesHelper.MakerParams args = default(TrophiesHelper.MakerParams);
			return TrophiesHelper.GetTrophyItemContexts(user, alianceAchievementBonusInfo, args);
		}
	}
}
