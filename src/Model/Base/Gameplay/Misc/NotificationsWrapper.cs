/*
 * Turns gameplay events into localized UI notifications for the current user and queues them for
 * display. Each public event method picks a notification type and localization key from the
 * event's data, then hands off to one of two private paths. The main path puts the notification
 * straight into the Notifications queue and signals NotificationAdded. The side path holds
 * notifications in SideNotifications until FlushSideNotifications moves them into the main queue.
 * Both paths first apply the user's stored per-type display settings through CanShow, and timed
 * events are also checked against LastNormalizationTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Achievements;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.SectorScene;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Skills;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Misc {
	public class NotificationsWrapper : NotificationsWrapperReadOnly
	{
		/// <summary>
		/// On creation, queues the daily loyalty reward notification if the program is enabled and
		/// the last two sign-ins fall on different calendar days. For example, a previous sign-in
		/// at 23:50 on day 1 and the current one at 00:10 on day 2 compare only by .Date, so they
		/// count as different days and the notification is queued.
		/// </summary>
		public NotificationsWrapper(User user, UserWrapper wrapper) : base(user, wrapper) {
			var timeNow = user.GameData.CommonData.LastSignInTime;
			var timePrev = user.GameData.CommonData.LastSignInTimePrev;
			// A user with no previous sign-in on record gets no loyalty notification, even on
			// first login.
			if(timePrev == null || !AppModel.Settings.Features.LoyaltyProgramEnabled) {
				return;
			}
			if(timeNow.Date != timePrev.Value.Date) {
				EnqueueNotification(UiNotificationTypeId.LoyalityPrizeObtained, "ui-notification-dailyLoyaltyProgramRewardReceived");
			}
		}
	
		/// <summary>
		/// Only moves the cutoff forward, so an earlier timestamp passed later cannot reopen
		/// already-suppressed events.
		/// </summary>
		public void SetLastNormalizationTime(DateTime time) {
			if(time > LastNormalizationTime) {
				LastNormalizationTime = time;
			}
		}

		/// <summary>
		/// Events with no timestamp are never treated as already notified. Only times strictly
		/// earlier than the cutoff are suppressed, so an event stamped exactly at
		/// LastNormalizationTime still produces a notification.
		/// </summary>
		private bool AlreadyNotified(DateTime? time) {
			return time != null && time.Value < LastNormalizationTime;
		}

		/// <summary>
		/// Stores the given dictionary reference as the user's notification settings, creating the
		/// container on first use. A null argument leaves the existing settings untouched.
		/// </summary>
		public void SaveSettings(Dictionary<int, int> settings) {
			if(settings == null) {
				return;
			}
			if(GameData.UnityNotificationData == null) {
				GameData.UnityNotificationData = new UnityNotificationData();
			}
			GameData.UnityNotificationData.NotificationSettings = settings;
		}

		/// <summary>
		/// These internal settings are what CanShow reads: a type id maps to a show/hide flag, and
		/// the AllDisabled key acts as a master switch.
		/// </summary>
		public void SaveInternalSettings(Dictionary<int, bool> settings) {
			if(settings == null) {
				return;
			}
			if(GameData.UnityNotificationData == null) {
				GameData.UnityNotificationData = new UnityNotificationData();
			}
			GameData.UnityNotificationData.InternalNotificationSettings = settings;
		}

		/// <summary>
		/// Goes through the side path, so nothing is visible until FlushSideNotifications runs.
		/// </summary>
		public void TournamentBonusCoeffChanged(QuestState state) {
			EnqueueSideNotification(state, UiNotificationTypeId.TournamentBonusCoeffChanged, "ui-notification-tournament-bonusCoefficientChanged");
		}

		/// <summary>
		/// Quest completions are deferred through the side path. Global-mission and PvP completions
		/// attach the user's current global mission object, not the passed state, as the
		/// notification's subject.
		/// </summary>
		public void QuestCompleted(QuestState state) {
			var quest = User.Quests[state.QuestId];
			switch(quest.CategoryId) {
				case QuestCategoryId.GlobalMission:
					EnqueueSideNotification(User.GlobalEvents.GlobalMission, UiNotificationTypeId.GlobalMissionCompleted, "ui-notification-globalMissionCompleted");
					break;
				case QuestCategoryId.PvP:
					EnqueueSideNotification(User.GlobalEvents.GlobalMission, UiNotificationTypeId.PvpQuestCompleted, "ui-notification-pvpMissionCompleted");
					break;
				case QuestCategoryId.Daily:
					EnqueueSideNotification(state, GetDailyQuestNotificationType(state), "ui-notification-dailyQuestCompleted");
					break;
				case QuestCategoryId.RaidStory:
					EnqueueSideNotification(state, UiNotificationTypeId.RaidStoryCompleted, "ui-notification-raidStoryMissionCompleted");
					break;
				case QuestCategoryId.Tournament:
					EnqueueSideNotification(state, UiNotificationTypeId.TournamentCompleted, "ui-notification-tournamentCompleted");
					break;
				default:
					EnqueueSideNotification(state, UiNotificationTypeId.QuestCompleted, "ui-notification-questCompleted");
					break;
			}
		}

		/// <summary>
		/// Expired items whose type is missing from black-market static data are skipped. Of the
		/// rest, only items whose effect is UserAutoMoveTroopsBunker produce a notification; all
		/// other expirations pass silently.
		/// </summary>
		public void EffectsExpired(List<ItemExpirationData> expiredItemsId) {
			if(expiredItemsId == null || expiredItemsId.Count == 0) {
				return;
			}
			foreach(var expiredItem in expiredItemsId) {
				var expirationItem = StaticData.Current.BlackMarketData.GetType((int)expiredItem.TypeId);
				if(expirationItem == null) {
					continue;
				}
				if(expirationItem.EffectData != null) {
					if (expirationItem.EffectData.TypeId == EffectTypeId.UserAutoMoveTroopsBunker)
					{
						EnqueueNotification(expirationItem.Id, UiNotificationTypeId.ExpiredEffect, "ui-notification-expiredEffect", expirationItem.Name);
					}
				}
			}
		}

		/// <summary>
		/// Converts the quest's prototype id into a daily-quest description id by subtracting the
		/// static minimum. For example, if the minimum were 1000, prototype 1007 would match
		/// description 7. SingleOrDefault throws if two descriptions share that id. A missing match
		/// or an unknown kind falls back to the personal daily type.
		/// </summary>
		private UiNotificationTypeId GetDailyQuestNotificationType(QuestState state) {
			var foundDQ = StaticData.Current.DailyQuestData.QuestDescriptions.SingleOrDefault(q => q.QuestId == state.PrototypeId - StaticData.DailyQuestsMinPrototypeId);
			if (foundDQ == null)
			{
				return UiNotificationTypeId.PersonalDailyQuestCompleted;
			}
			switch (foundDQ.Kind)
			{
				case DailyQuestKind.Alliance:
					return UiNotificationTypeId.AllianceDailyQuestCompleted;
				case DailyQuestKind.Daily:
					return UiNotificationTypeId.PersonalDailyQuestCompleted;
				case DailyQuestKind.Vip:
					return UiNotificationTypeId.VipDailyQuestCompleted;
				default:
					return UiNotificationTypeId.PersonalDailyQuestCompleted;
			}
		}

		/// <summary>
		/// Queues the award notification only for completed quests that carry some bonus, whether
		/// from the quest definition, the state, or the player's selection. Unlike the other object
		/// notifications, this one is built with UserEditContext.Current and carries the selected
		/// bonuses for the UI.
		/// </summary>
		public void QuestAwardReceived(QuestState state, List<int> selectedBonuses) {
			var quest = User.Quests[state.QuestId];
			if(!User.Quests.IsCompleted(state)) {
				return;
			}
			// All three bonus sources must be empty for an early return. An empty but non-null
			// Bonuses collection on the quest or the state still lets the notification through.
			if(quest.Bonuses == null && state.Bonuses == null && (selectedBonuses == null || !selectedBonuses.Any())) {
				return;
			}
			Notification notification;
			string localizationKey;
			switch(quest.CategoryId) {
				case QuestCategoryId.GlobalMission:
					notification = new Notification<QuestState>(UserEditContext.Current, state, UiNotificationTypeId.GlobalMissionAwardReceived) {SelectedBonuses = selectedBonuses};
					localizationKey = "ui-notification-QuestAwardReceived";
					break;
				case QuestCategoryId.Daily:
					notification = new Notification<QuestState>(UserEditContext.Current, state, UiNotificationTypeId.DailyQuestAwardReceived) { SelectedBonuses = selectedBonuses };
					localizationKey = "ui-notification-DailyQuestAwardReceived";
					break;
				case QuestCategoryId.PvP:
					notification = new Notification<QuestState>(UserEditContext.Current, state, UiNotificationTypeId.PvpQuestAwardReceived) {SelectedBonuses = selectedBonuses};
					localizationKey = "ui-notification-pvpQuestAwardReceived";
					break;
				case QuestCategoryId.Tournament:
					notification = new Notification<QuestState>(UserEditContext.Current, state, UiNotificationTypeId.TournamentAwardReceived) { SelectedBonuses = selectedBonuses };
					localizationKey = "ui-notification-tournamentAwardReceived";
					break;
				default:
					notification = new Notification<QuestState>(UserEditContext.Current, state, UiNotificationTypeId.QuestAwardReceived) { SelectedBonuses = selectedBonuses };
					localizationKey = "ui-notification-QuestAwardReceived";
					break;
			}
			EnqueueNotification(notification, localizationKey, quest.Name);
		}

		public void ViralityRewardReceived(AchievementTypeId type) {
			EnqueueNotification((long)type, UiNotificationTypeId.ViralityRewardReceived, "ui-notification-viralityRewardReceived");
		}

		/// <summary>
		/// Passing the event time lets events replayed from before LastNormalizationTime be dropped
		/// instead of shown a second time.
		/// </summary>
		public void BuildingCompleted(SceneObject building, DateTime? time = null) {
			if(AlreadyNotified(time)) {
				return;
			}
			// The building's type name and level fill the localized string's format placeholders
			// in that order.
			EnqueueNotification(building, UiNotificationTypeId.BuildingCompleted, "ui-notification-buildingCompleted", building.Type.Name, building.Level);
		}

		public void TechnologyResearchCompleted(SceneObject technology, DateTime? time = null) {
			if(AlreadyNotified(time)) {
				return;
			}
			EnqueueNotification(technology, UiNotificationTypeId.TechnologyResearchCompleted, "ui-notification-technologyResearchCompleted", technology.Type.Name, technology.Level);
		}

		public void SkillResearchCompleted(Skill skill, DateTime? time = null) {
			if(AlreadyNotified(time)) {
				return;
			}
			// The skill's display name comes from static skill data, while the level comes from
			// its construction info.
			var skillType = StaticData.Current.SkillData.GetSkillType(skill.TypeId);
			EnqueueNotification(skill, UiNotificationTypeId.SkillResearchCompleted, "ui-notification-SkillResearchCompleted", skillType.Name, skill.ConstructionInfo.Level);
		}

		public void TrainingCompleted(TroopsOrder order, DateTime? time = null) {
			if(AlreadyNotified(time)) {
				return;
			}
			// The unit type comes from static object data by the order's type id, and the message
			// reports the order's total count.
			var unitType = StaticData.GetObjectType(order.TypeId);
			EnqueueNotification(order, UiNotificationTypeId.TrainingCompleted, "ui-notification-TrainingCompleted", unitType.Name, order.TotalCount);
		}

		/// <summary>
		/// Only units owned by this user are reported. The bunker check comes before the trading
		/// check, so a troop unit returning from a bunker is never reported as a trading return.
		/// Anything else falls through to the generic arrival message.
		/// </summary>
		public void UnitArrivedToOwner(Unit unit, DateTime? time = null) {
			if(AlreadyNotified(time)) {
				return;
			}
			if(AppModel.UserId != unit.OwnerUserId) {
				return;
			}
			if(unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Bunker) {
				EnqueueNotification(unit, UiNotificationTypeId.UnitReturnedFromBunker, "ui-notification-UnitReturnedFromBunker");
				return;
			}
			if(unit.TradingPayload != null) {
				EnqueueNotification(unit, UiNotificationTypeId.TradingUnitReturned, "ui-notification-TradingUnitReturned");
				return;
			}
			EnqueueNotification(unit, UiNotificationTypeId.UnitArrivedBack, "ui-notification-UnitArrivedBack");
		}

		/// <summary>
		/// Trading units notify both sides: the owner sees that the caravan arrived, and any other
		/// viewer is the receiving party. Troop arrivals notify only the owner, and only for bunker
		/// orders or for reinforcements aimed at a user or location. Every other order produces
		/// nothing.
		/// </summary>
		public void UnitArrivedToTarget(Unit unit, DateTime? time = null) {
			if(AlreadyNotified(time)) {
				return;
			}
			if(unit.TradingPayload != null) {
				if(AppModel.UserId == unit.OwnerUserId) {
					EnqueueNotification(unit, UiNotificationTypeId.TradingUnitArrived, "ui-notification-TradingUnitArrived");
					return;
				}
				EnqueueNotification(unit, UiNotificationTypeId.TradingUnitArrivedToMe, "ui-notification-TradingUnitArrivedToMe");
				return;
			}
			if(unit.TroopsPayload == null || AppModel.UserId != unit.OwnerUserId) {
				return;
			}
			switch(unit.TroopsPayload.Order) {
				case TroopsOrderId.Bunker:
					EnqueueNotification(unit, UiNotificationTypeId.UnitInBunker, "ui-notification-UnitInBunker");
					break;
				case TroopsOrderId.Reinforcement:
					if(unit.TargetTypeId == MapObjectTypeId.UserOrLocation) {
						EnqueueNotification(unit, UiNotificationTypeId.ReinforcementUnitArrived, "ui-notification-ReinforcementUnitArrived");
					}
					break;
			}
		}

		/// <summary>
		/// Reports incoming units sent by another player at this user. Own units, non-troop units
		/// and units aimed at someone else are ignored, and among troop orders only robbery,
		/// occupation and reinforcement produce a notification.
		/// </summary>
		public void UnitAdded(Unit unit) {
			if(unit.OwnerUserId == AppModel.UserId || unit.TroopsPayload == null || unit.TargetUserId != AppModel.UserId) {
				return;
			}
			switch(unit.TroopsPayload.Order) {
				case TroopsOrderId.Robbery:
				case TroopsOrderId.Occupation:
					EnqueueNotification(unit, UiNotificationTypeId.AttackWasSentToMe, "ui-notification-userAttacked");
					break;
				case TroopsOrderId.Reinforcement:
					EnqueueNotification(unit, UiNotificationTypeId.ReinforcementWasSentToMe, "ui-notification-reinforcement");
					break;
			}
		}

		public void NickChanged() {
			EnqueueNotification(UiNotificationTypeId.NickChanged, "ui-notification-NickChanged");
		}

		public void AvatarChanged() {
			EnqueueNotification(UiNotificationTypeId.AvatarChanged, "ui-notification-AvatarChanged");
		}

		public void HospitalTroopsResurrected() {
			EnqueueNotification(UiNotificationTypeId.TroopsResurrected, "ui-notification-HospitalTroopsResurrected");
		}

		public void AntigenSent() {
			EnqueueNotification(UiNotificationTypeId.AntigenSent, "ui-notification-AntigenSent");
		}

		public void MineResourcesCollected() {
			EnqueueNotification(UiNotificationTypeId.MineResourcesCollected, "ui-notification-MineResourcesCollected");
		}

		public void TroopsMutated() {
			EnqueueNotification(UiNotificationTypeId.TroopsMutated, "ui-notification-TroopsMutated");
		}

		/// <summary>
		/// The count fills the single placeholder of the crystals message.
		/// </summary>
		public void GoldMoneyAdded(int goldMoneyCount) {
			EnqueueNotification(UiNotificationTypeId.GoldMoneyAdded, "ui-notification-crystallsCount", goldMoneyCount);
		}

		/// <summary>
		/// Uses a separate key whose string takes two placeholders, the crystal count and then the
		/// blue light points.
		/// </summary>
		public void BlueLightAdded(int goldMoneyCount, double blueLightPoints) {
			EnqueueNotification(UiNotificationTypeId.BluelightAdded, "ui-notification-crystallsCountWithBluelight", goldMoneyCount, blueLightPoints);
		}

		public void FinishConversionJob() {
			EnqueueNotification(UiNotificationTypeId.FinishConversionJob, "ui-notification-finishConversionJob");
		}

		public void StaticBonusItemReceived(long itemId) {
			EnqueueSideNotification(itemId, UiNotificationTypeId.StaticBonusItemReceived, "ui-notification-staticBonusItemReceived");
		}

		public void AllianceMissionStarted() {
			EnqueueNotification(UiNotificationTypeId.AllianceMissionStarted, "ui-notification-allianceMissionStarted");
		}

		/// <summary>
		/// Session chest notifications carry the prize object for the UI and use id 0, because no
		/// scene object is attached.
		/// </summary>
		public void SessionChestReceived(UserPrize prize) {
			var notification = new Notification(0, UiNotificationTypeId.SessionChestReceived) {Prize = prize};
			EnqueueNotification(notification, "ui-notification-rewardReceived");
		}

		public void TradingUnitSent() {
			EnqueueNotification(UiNotificationTypeId.TradingUnitSent, "ui-notification-tradingUnitSent");
		}

		public void FreeGiftSend() {
			EnqueueNotification(UiNotificationTypeId.FreeGiftsSent, "forms-viralityForm-giftsSentMessage");
		}

		/// <summary>
		/// Any positive GoldMoney switches to the crystals variant. Null resources or zero gold
		/// take the generic branch, which stores the same resources reference, null included.
		/// </summary>
		public void ResourcesSentOnTower(long towerId, Resources resources) {
			if(resources != null && resources.GoldMoney > 0) {
				var notification = new Notification(towerId, UiNotificationTypeId.GoldMoneySentOnTower) { Resources = resources };
				EnqueueNotification(notification, "ui-notification-CrystalsSentOnTower");
			} else {
				var notification = new Notification(towerId, UiNotificationTypeId.ResourcesSentOnTower) { Resources = resources };
				EnqueueNotification(notification, "ui-notification-ResourcesSentOnTower");
			}
		}

		/// <summary>
		/// Maps incoming messages to notifications. Battle results branch on the attacker's order
		/// and on who owns the sector; the other supported message types each map straight to one
		/// type. Messages of any other type, or with no body, are ignored.
		/// </summary>
		public void MessageReceived(Message message) {
			if(message == null || message.Body == null) {
				return;
			}
			switch(message.Body.TypeId) {
				case MessageTypeId.BattleResult:
					var battleResult = message.Body.BattleResult;
					if(battleResult == null) {
						return;
					}
					switch(battleResult.AttackerTroopsOrder) {
						case TroopsOrderId.Robbery:
						case TroopsOrderId.Occupation:
							// A non-negative SectorUserId means the battle happened at a player's
							// sector. That case splits into this user attacking, a raid result
							// arriving, or this user being attacked.
							if(battleResult.SectorUserId >= 0) {
								if(battleResult.AttackerUserId == AppModel.UserId) {
									EnqueueNotification(message, UiNotificationTypeId.BattleUnitArrived, "ui-notification-BattleUnitArrived");
								} else if(battleResult.RaidResult != null) {
									EnqueueNotification(message, UiNotificationTypeId.ReinforcementUnitArrivedToRaidLocation, "ui-notification-ReinforcementUnitArrived");
								} else {
									EnqueueNotification(message, UiNotificationTypeId.BattleUnitArrivedToMe, "ui-notification-BattleUnitArrivedToMe");
								}
							}
							else
							{
								// A negative SectorUserId is negated to get the location note key;
								// for example, -5 looks up note 5. Only tower locations produce a
								// notification.
								var emitterObjectNote = (LocationNote)AppModel.LocationNotes[-battleResult.SectorUserId];
								if(emitterObjectNote == null || !emitterObjectNote.IsTower) {
									return;
								}
								// A negative attacker id takes the MorganaAttacksEmitter branch.
								// Otherwise the branch depends on whether the attacker is this
								// user.
								if(battleResult.AttackerUserId < 0L) {
									EnqueueNotification(message, UiNotificationTypeId.MorganaAttacksEmitter, "ui-notification-MorganaAttacksEmitter");
								} else if(battleResult.AttackerUserId == AppModel.UserId) {
									EnqueueNotification(message, UiNotificationTypeId.BattleUnitArrived, "ui-notification-BattleUnitArrived");
								} else {
									EnqueueNotification(message, UiNotificationTypeId.PlayerAttacksEmitter, "ui-notification-PlayerAttacksEmitter");
								}
							}
							break;
						case TroopsOrderId.Intelligence:
							// The key suffix selects the message variant: the bare key when this
							// user sent the scout, "ToUser" for a scouted player or unknown
							// location, and "-tower" or "-mine" for known locations. A location
							// that is neither tower nor mine gets no notification.
							const string prefix = "ui-notification-IntelligenceUnitArrived";
							if(battleResult.AttackerUserId == AppModel.UserId)
							{  
								EnqueueNotification(message, UiNotificationTypeId.IntelligenceUnitArrivedToUser, prefix);
							}
							else
							{
								// The lookup runs with the negated sector id before the sign test.
								// For positive sector ids the note is not used, because
								// SectorUserId > 0 already picks the player variant.
								var emitterObjectNote = (LocationNote)AppModel.LocationNotes[-battleResult.SectorUserId];
								if(battleResult.SectorUserId > 0 || emitterObjectNote == null)
								{
									EnqueueNotification(message, UiNotificationTypeId.IntelligenceUnitArrived, prefix + "ToUser");
								}
								else if(emitterObjectNote.IsTower)
								{
									EnqueueNotification(message, UiNotificationTypeId.IntelligenceUnitArrived, prefix + "-tower");
								}
								else if(emitterObjectNote.IsMine)
								{
									EnqueueNotification(message, UiNotificationTypeId.IntelligenceUnitArrived, prefix + "-mine");
								}
							}
							break;
					}
					break;
				case MessageTypeId.ReinforcmentArrived:
					EnqueueNotification(message, UiNotificationTypeId.ReinforcementArrivedToMe, "ui-notification-reinforcementArrived");
					break;
				case MessageTypeId.TeleportationSucceeded:
					EnqueueNotification(UiNotificationTypeId.SuccesfulTeleportation, "ui-notification-SuccesfulTeleportation");
					break;
				case MessageTypeId.TeleportationFailed:
					EnqueueNotification(UiNotificationTypeId.UnsuccesfulTeleportation, "ui-notification-UnsuccesfulTeleportation");
					break;
				case MessageTypeId.AllianceRequestAccepted:
					EnqueueNotification(UiNotificationTypeId.AllianceRequestAccepted, "ui-notification-AllianceRequestAccepted");
					break;
			}
		}

		public void GemActivated() {
			EnqueueNotification(UiNotificationTypeId.GemActivated, "popups-gems-gemActivated");
		}

		public void GemCrafting() {
			EnqueueNotification(UiNotificationTypeId.GemActivated, "popups-gems-gemUpgrade");
		}

		/// <summary>
		/// Each kind of data on the item is checked on its own, so one item can queue several
		/// notifications. For resource and VIP items, a purchase is reported as a black-market
		/// purchase, while activating an owned item gives the activation message instead.
		/// </summary>
		public void ItemActivated(BlackMarketItem item, bool itemBuyed) {
			if(item.ResourcesData != null) {
				// Crystals are announced only when the item is activated rather than bought.
				if(!itemBuyed && item.ResourcesData.Resources.GoldMoney > 0) {
					EnqueueNotification(UiNotificationTypeId.GoldMoneyAdded, "ui-notification-crystallsCount", item.ResourcesData.Resources.GoldMoney);
				}
				if(itemBuyed) {
					BlackmarketItemBought(item);
				}
			}
			if(item.VipActivatorData != null) {
				if(itemBuyed) {
					BlackmarketItemBought(item);
				} else {
					EnqueueNotification(item.Id, UiNotificationTypeId.VipActivatorUsed, "ui-notification-vipActivatorApplied", item.Name);
				}
			}
			if(item.StaticBonusPackData != null) {
				EnqueueNotification(item.Id, UiNotificationTypeId.ItemActivated, "ui-notification-rewardReceived");
			}
			if(item.ResetDaily != null) {
				EnqueueNotification(item.Id, UiNotificationTypeId.ResetDailyActivated, "ui-notification-resetDailyItemActivated", item.Name);
			}
		}

		/// <summary>
		/// A null item still produces the purchase message, but with id 0 instead of the item id.
		/// </summary>
		public void BlackmarketItemBought(BlackMarketItem item) {
			if(item == null) {
				EnqueueNotification(UiNotificationTypeId.BlackMarketItemBought, "ui-notification-BlackMarketItemWasBought");
			} else {
				EnqueueNotification(item.Id, UiNotificationTypeId.BlackMarketItemBought, "ui-notification-BlackMarketItemWasBought");
			}
		}

		public void CancelUnitItemActivated() {
			EnqueueNotification(UiNotificationTypeId.CancelUnit, "ui-notification-cancelUnitItemActivated");
		}

		/// <summary>
		/// Purchases are reported only for type ids found in static object data; unknown ids are
		/// dropped silently. The message shows the type name and the bought count.
		/// </summary>
		public void BlackMarketTroopsBought(int typeId, int count) {
			var unitType = StaticData.GetObjectType(typeId);
			if(unitType != null) {
				EnqueueNotification(typeId, UiNotificationTypeId.BlackMarketUnitWasBought, "ui-notification-BlackMarketUnitBought", unitType.Name, count);
			}
		}

		/// <summary>
		/// Drawings are resolved through the same static object lookup as troops, keyed by the item
		/// id.
		/// </summary>
		public void BlackMarketDrawingBought(int itemId, int count) {
			var unitType = StaticData.GetObjectType(itemId);
			if(unitType != null) {
				EnqueueNotification(itemId, UiNotificationTypeId.BlackMarketDrawingWasBought, "ui-notification-BlackMarketDrawingBought", unitType.Name, count);
			}
		}

		public void BlackMarketSkinActivated(SectorSkinType skinType) {
			EnqueueNotification(skinType.Id, UiNotificationTypeId.BlackMarketSkinWasBought, "ui-notification-BlackMarketSkinWasBought");
		}

		public void BlackMarketCaravanBoostBought() {
			EnqueueNotification(UiNotificationTypeId.BlackMarketCaravansBoostWasBought, "ui-notification-BlackMarketItemWasBought");
		}

		public void BlackMarketExtraUsersBought() {
			EnqueueNotification(UiNotificationTypeId.BlackMarketExtraUsersWasBought, "ui-notification-BlackMarketItemWasBought");
		}

		public void BlackMarketSkillPoinsBought() {
			EnqueueNotification(UiNotificationTypeId.BlackMarketSkillPointWasBought, "ui-notification-BlackMarketItemWasBought");
		}

		public void BlackMarketItemBought(BlackMarketItem item) {
			EnqueueNotification(item.Id, UiNotificationTypeId.BlackMarketItemBought, "ui-notification-BlackMarketItemWasBought");
		}

		public void InventoryUpgraded(SceneObject item) {
			EnqueueNotification(item, UiNotificationTypeId.InventoryUpgraded, "ui-notification-inventoryUpgraded");
		}

		public void InventoryDestroyed(SceneObject item) {
			EnqueueNotification(item, UiNotificationTypeId.InventoryDestroyed, "ui-notification-inventoryDestroyed");
		}

		public void AllianceInviteSent() {
			EnqueueNotification(UiNotificationTypeId.AllianceInviteSent, "ui-notification-AllianceInviteSent");
		}

		public void AcceptAllianceInvitation() {
			EnqueueNotification(UiNotificationTypeId.AllianceInvitationAccepted, "ui-notification-AllianceInvitationAccepted");
		}

		/// <summary>
		/// The alliance achievement type travels on the notification for the UI, with id 0 because
		/// no object is attached.
		/// </summary>
		public void AllianceAchievementBonusReceived(AllianceAchievementTypeId typeId) {
			var notification = new Notification(0, UiNotificationTypeId.AllianceAchievementBonusReceived) { AllianceAchievementTypeId = typeId };
			EnqueueNotification(notification, "ui-notification-AllianceAchievementBonusReceived");
		}

		/// <summary>
		/// Events with no subject object use id 0.
		/// </summary>
		private void EnqueueNotification(UiNotificationTypeId typeId, string localizationKey, params object[] objects) {
			EnqueueNotification(0, typeId, localizationKey, objects);
		}

		private void EnqueueNotification(long id, UiNotificationTypeId typeId, string localizationKey, params object[] objects) {
			EnqueueNotification(new Notification(id, typeId), localizationKey, objects);
		}

		/// <summary>
		/// Wraps the subject in a generic notification tied to UserReadContext.Current, so the UI
		/// can refer back to the live object.
		/// </summary>
		private void EnqueueNotification<T>(T obj, UiNotificationTypeId typeId, string localizationKey, params object[] objects) where T : class, IUpdatable<T> {
			EnqueueNotification(new Notification<T>(UserReadContext.Current, obj, typeId), localizationKey, objects);
		}

		/// <summary>
		/// The settings check runs before localization, so suppressed types cost no lookup.
		/// Arguments are formatted only when present; with none, the localized text is used
		/// verbatim, and string.Format throws if the text needs more arguments than were given.
		/// Every enqueue here also fires NotificationAdded.
		/// </summary>
		private void EnqueueNotification(Notification notification, string localizationKey, params object[] objects) {
			if(!CanShow(notification)) {
				return;
			}
			var message = Localizer.Instance.Localize(localizationKey);
			notification.Message = (objects == null || objects.Length == 0 ? message : string.Format(message, objects));
			Notifications.Enqueue(notification);
			NotificationAdded.Enqueue();
		}

		private void EnqueueSideNotification(UiNotificationTypeId typeId, string localizationKey, params object[] objects) {
			EnqueueSideNotification(0, typeId, localizationKey, objects);
		}

		private void EnqueueSideNotification(long id, UiNotificationTypeId typeId, string localizationKey, params object[] objects) {
			EnqueueSideNotification(new Notification(id, typeId), localizationKey, objects);
		}

		private void EnqueueSideNotification<T>(T obj, UiNotificationTypeId typeId, string localizationKey, params object[] objects) where T : class, IUpdatable<T> {
			EnqueueSideNotification(new Notification<T>(UserReadContext.Current, obj, typeId), localizationKey, objects);
		}

		/// <summary>
		/// Same filtering and formatting as the main path, but the result only joins the pending
		/// SideNotifications list and no NotificationAdded signal fires. CanShow is evaluated when
		/// the notification is created, not when the list is flushed.
		/// </summary>
		private void EnqueueSideNotification(Notification notification, string localizationKey, params object[] objects) {
			if(!CanShow(notification)) {
				return;
			}
			var message = Localizer.Instance.Localize(localizationKey);
			notification.Message = (objects == null || objects.Length == 0 ? message : string.Format(message, objects));
			SideNotifications.Add(notification);
		}

		/// <summary>
		/// Moves pending side notifications into the main queue in the order they were added, then
		/// empties the list. NotificationAdded fires even when there was nothing to move.
		/// </summary>
		public void FlushSideNotifications() {
			foreach(var notification in SideNotifications) {
				Notifications.Enqueue(notification);
			}
			SideNotifications.Clear();
			NotificationAdded.Enqueue();
		}

		/// <summary>
		/// With no settings stored, everything is shown. If an AllDisabled entry exists, it alone
		/// decides the result: true hides every notification, and false shows every one without
		/// checking per-type flags. Otherwise only a type stored with false is hidden, and types
		/// absent from the dictionary are shown.
		/// </summary>
		private bool CanShow(Notification notification) {
			var data = GameData.UnityNotificationData;
			if(data != null && data.InternalNotificationSettings != null) {
				bool show;
				if(data.InternalNotificationSettings.TryGetValue((int)UiNotificationTypeId.AllDisabled, out show)) {
					return !show;
				}
				if(data.InternalNotificationSettings.TryGetValue((int)notification.TypeId, out show) && !show) {
					return false;
				}
			}
			return true;
		}
	}
}
