/*
 * Maps UI notification type ids to presentation choices: the description icon, the info-panel icon
 * type, the content layout, whether the notification can be clicked and whether a new notification
 * may interrupt the one on screen. It also sends a click to the matching form or battle report.
 * The only shared state is the static readonly type arrays. Where the user's data is needed, a
 * read context from AppModel is opened in a using block and closed before any form opens, so only
 * plain values such as ids and flags cross into AppViewModel.Forms.Open.
 */
using System;
using Assets.Dependencies.Utility;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Skills;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls.NotificationPopup;
using Assets.ViewModel.Base.Forms.CommandCenter;
using Assets.ViewModel.Base.Forms.DailyQuests;
using Assets.ViewModel.Base.Forms.MailForm;
using Assets.ViewModel.Base.Forms.MyItems;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Base.Forms.SideMissions;

namespace Assets.ViewModel.Base.Common.Misc
{
    public static class NotificationHelper
    {
        /// <summary>
        /// Picks the popup layout: GetContentType returns QuestReward for the listed award-style
        /// ids and VariaNotificationInfo for every other id.
        /// </summary>
        public enum NotificationContentType
        {
            QuestReward,
            VariaNotificationInfo
        }

        /// <summary>
        /// Members take the implicit values 0 to 17 in declaration order, so inserting or
        /// reordering a member changes the numbers of every member after it.
        /// </summary>
        public enum DescriptionIcon
        {
            Resources,
            BattleArrived,
            Reinforcement,
            Attack,
            NickChanged,
            ItemActivated,
            UnitReturnedBack,
            Bunker,
            Antigen,
            Morgana,
            GoldMoney,
            Intelligence,
            TroopsResurected,
            TroopsMutatated,
            TroopsReturnedFromBunker,
            Alliance,
            GlobalMission,
            RaidSideMission
        }

        public static readonly NotificationDisplayState[] DisplayStatesForInterruption = new[]
        {
            NotificationDisplayState.Opening,
            NotificationDisplayState.Display
        };

        /// <summary>
        /// GetDisplayMode allows interruption only for these types, and only when the incoming
        /// notification has the same type as the one on screen.
        /// </summary>
        private static readonly UiNotificationTypeId[] InterruptionAllowedNotifications = new[]
        {
            UiNotificationTypeId.QuestAwardReceived,
            UiNotificationTypeId.AllianceDailyQuestCompleted
        };

        /// <summary>
        /// Each type listed here has a case in ClickNotification that opens a form or a report. A
        /// type added here without such a case would be reported as clickable while a click does
        /// nothing.
        /// </summary>
        private static readonly UiNotificationTypeId[] ClickableNotifications = new[]
        {
            UiNotificationTypeId.ReinforcementWasSentToMe,
            UiNotificationTypeId.AttackWasSentToMe,
            UiNotificationTypeId.ReinforcementArrivedToMe,
            UiNotificationTypeId.BattleUnitArrivedToMe,
            UiNotificationTypeId.BattleUnitArrived,
            UiNotificationTypeId.IntelligenceUnitArrivedToUser,
            UiNotificationTypeId.IntelligenceUnitArrived,
            UiNotificationTypeId.MorganaAttacksEmitter,
            UiNotificationTypeId.PlayerAttacksEmitter,
            UiNotificationTypeId.TradingUnitArrived,
            UiNotificationTypeId.TradingUnitArrivedToMe,
            UiNotificationTypeId.QuestCompleted,
            UiNotificationTypeId.PersonalDailyQuestCompleted,
            UiNotificationTypeId.AllianceDailyQuestCompleted,
            UiNotificationTypeId.VipDailyQuestCompleted,
            UiNotificationTypeId.ReinforcementUnitArrivedToRaidLocation,
            UiNotificationTypeId.StaticBonusItemReceived
        };

        public static bool CheckIfIsClickable(UiNotificationTypeId notificationTypeId)
        {
            // A linear scan over the 17 entries; any type not listed returns false.
            for (var i = 0; i < ClickableNotifications.Length; i++)
            {
                if (ClickableNotifications[i] == notificationTypeId) return true;
            }
            return false;
        }

        public static NotificationDisplayMode GetDisplayMode(Notification newNotification, Notification notification)
        {
            // A missing notification on either side is treated as no permission to interrupt.
            if (newNotification == null || notification == null)
                return NotificationDisplayMode.InterruptionForbidden;

            // Both conditions must hold. Two QuestAwardReceived notifications allow interruption,
            // but QuestAwardReceived arriving over AllianceDailyQuestCompleted does not, even
            // though both types are in the list.
            if (newNotification.TypeId == notification.TypeId && InterruptionAllowedNotifications.Contains(newNotification.TypeId))
                return NotificationDisplayMode.InterruptionAllowed;

            return NotificationDisplayMode.InterruptionForbidden;
        }

        public static DescriptionIcon GetDescriptionIconIndex(UiNotificationTypeId notificationTypeId)
        {
            // Resources is the fallback, so any id without a case (QuestCompleted, for example)
            // gets the Resources icon, the same as the trading ids that map to it explicitly.
            var result = DescriptionIcon.Resources;
            switch (notificationTypeId)
            {
                case UiNotificationTypeId.TradingUnitArrivedToMe:
                case UiNotificationTypeId.TradingUnitArrived:
                case UiNotificationTypeId.TradingUnitSent:
                case UiNotificationTypeId.ResourcesSentOnTower:
                    result = DescriptionIcon.Resources;
                    break;
                case UiNotificationTypeId.BattleUnitArrivedToMe:
                case UiNotificationTypeId.BattleUnitArrived:
                    result = DescriptionIcon.BattleArrived;
                    break;
                case UiNotificationTypeId.ReinforcementUnitArrived:
                case UiNotificationTypeId.ReinforcementUnitArrivedToRaidLocation:
                case UiNotificationTypeId.ReinforcementWasSentToMe:
                case UiNotificationTypeId.ReinforcementArrivedToMe:
                    result = DescriptionIcon.Reinforcement;
                    break;
                case UiNotificationTypeId.AllianceInviteSent:
			    case UiNotificationTypeId.AllianceInvitationAccepted:
			    case UiNotificationTypeId.AllianceRequestAccepted:
                    result = DescriptionIcon.Alliance;
                    break;
                case UiNotificationTypeId.AttackWasSentToMe:
                case UiNotificationTypeId.PlayerAttacksEmitter:
                    result = DescriptionIcon.Attack;
                    break;
                case UiNotificationTypeId.NickChanged:
                    result = DescriptionIcon.NickChanged;
                    break;
                case UiNotificationTypeId.UnitArrivedBack:
                    result = DescriptionIcon.UnitReturnedBack;
                    break;
                case UiNotificationTypeId.UnitInBunker:
                    result = DescriptionIcon.Bunker;
                    break;
                case UiNotificationTypeId.UnitReturnedFromBunker:
                    result = DescriptionIcon.TroopsReturnedFromBunker;
                    break;
                case UiNotificationTypeId.AntigenSent:
                    result = DescriptionIcon.Antigen;
                    break;
                case UiNotificationTypeId.MorganaAttacksEmitter:
                    result = DescriptionIcon.Morgana;
                    break;
                case UiNotificationTypeId.GoldMoneySentOnTower:
                case UiNotificationTypeId.GoldMoneyAdded:
                case UiNotificationTypeId.BlackMarketUnitWasBought:
                case UiNotificationTypeId.BlackMarketDrawingWasBought:
                case UiNotificationTypeId.BlackMarketSkinWasBought:
                case UiNotificationTypeId.BlackMarketCaravansBoostWasBought:
                case UiNotificationTypeId.BlackMarketSkillPointWasBought:
                case UiNotificationTypeId.BlackMarketExtraUsersWasBought:
                case UiNotificationTypeId.BlackMarketItemBought:
                case UiNotificationTypeId.BluelightAdded:
                    result = DescriptionIcon.GoldMoney;
                    break;
                case UiNotificationTypeId.IntelligenceUnitArrived:
                case UiNotificationTypeId.IntelligenceUnitArrivedToUser:
                    result = DescriptionIcon.Intelligence;
                    break;
                case UiNotificationTypeId.TroopsResurrected:
                    result = DescriptionIcon.TroopsResurected;
                    break;
                case UiNotificationTypeId.TroopsMutated:
                    result = DescriptionIcon.TroopsMutatated;
                    break;
                case UiNotificationTypeId.GlobalMissionCompleted:
                case UiNotificationTypeId.PvpQuestCompleted:
                case UiNotificationTypeId.TournamentCompleted:
                    result = DescriptionIcon.GlobalMission;
                    break;
                case UiNotificationTypeId.RaidStoryCompleted:
                    result = DescriptionIcon.RaidSideMission;
                    break;
            }
            return result;
        }
        
        public static NotificationContentType GetContentType(UiNotificationTypeId notificationTypeId)
        {
            switch (notificationTypeId)
            {
                // Award, chest, prize and bonus ids share the reward layout; every other id falls
                // through to the general info layout.
                case UiNotificationTypeId.PvpQuestAwardReceived:
                case UiNotificationTypeId.SessionChestReceived:
                case UiNotificationTypeId.QuestAwardReceived:
                case UiNotificationTypeId.GlobalMissionAwardReceived:
                case UiNotificationTypeId.DailyQuestAwardReceived:
                case UiNotificationTypeId.ItemActivated:
                case UiNotificationTypeId.LoyalityPrizeObtained:
                case UiNotificationTypeId.AllianceAchievementBonusReceived:
                case UiNotificationTypeId.TournamentAwardReceived:
                case UiNotificationTypeId.ViralityRewardReceived:
                    return NotificationContentType.QuestReward;
            }
            return NotificationContentType.VariaNotificationInfo;
        }
        
        private static void OpenUnitReport(UserRef<Message> reportRef)
        {
            // A null ref has no report to resolve, so nothing opens and the current form is left
            // alone.
            if (reportRef.IsNull) return;

            long? reportId = null;
            // The report is resolved inside the read context and only its header id is kept. The
            // context is closed before OpenReport runs.
            using (var user = AppModel.ReadUser())
            {
                var report = reportRef.Get(user);
                // A ref that no longer resolves leaves reportId null, and OpenReport then returns
                // without opening anything.
                if (report != null) reportId = report.Header.Id;
            }

            OpenReport(reportId);
        }

        private static void OpenReport(long? reportId)
        {
            // If a battle result form is already showing this same message, the method returns so
            // the same report is not opened on top of itself.
            var currentState = AppViewModel.Forms.CurrentForm;
            if (currentState != null && currentState.Type == FormType.BattleResultForm)
            {
                var state = currentState.CurrentContextState as BattleResultContext.State;
                if (state != null && state.MessageId == reportId && reportId != null) return;
            }

            // Reached when no report id could be resolved; no form is opened.
            if (reportId == null)
                return;

            // Autoplay defaults to on when the feature setting is absent. When the setting is
            // present, autoplay is on only for users at or below that level. With the setting at
            // 10, a level 10 user gets ShowBattle true and a level 11 user gets false.
            var showBattle = true;
            if (AppModel.Settings.Features.AutoPlayBattleReportLevel != null)
            {
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    var level = AppModel.Settings.Features.AutoPlayBattleReportLevel;
                    showBattle = level != null && user.Experience.Level <= level.Value;
                }
            }

            // The cast to long cannot fail here because a null reportId returned above.
            AppViewModel.Forms.Open(FormType.BattleResultForm,
                                    new BattleResultContext.State
                                    {
                                        MessageId = (long) reportId,
                                        ShowBattle = showBattle
                                    });
        }

        /// <summary>
        /// This getter and the three below use an as-cast. A null notification, or one that carries
        /// a different payload type, yields default(UserRef&lt;SceneObject&gt;) instead of
        /// throwing.
        /// </summary>
        public static UserRef<SceneObject> GetSoRef(Notification notification)
        {
            var n = notification as Notification<SceneObject>;
            return n == null ? default(UserRef<SceneObject>) : n.Object;
        }

        public static UserRef<Skill> GetSkillRef(Notification notification)
        {
            var n = notification as Notification<Skill>;
            return n == null ? default(UserRef<Skill>) : n.Object;
        }
        
        public static UserRef<QuestState> GetQuestStateRef(Notification notification)
        {
            var n = notification as Notification<QuestState>;
            return n == null ? default(UserRef<QuestState>) : n.Object;
        }
        
        private static UserRef<Message> GetMessageRef(Notification notification)
        {
            var n = notification as Notification<Message>;
            return n == null ? default(UserRef<Message>) : n.Object;
        }
        
        /// <summary>
        /// Unlike the other getters, this uses a direct cast. A notification with another payload
        /// type throws InvalidCastException, and a null notification throws NullReferenceException
        /// when Object is read.
        /// </summary>
        public static UserRef<TroopsOrder> GetOrderRef(Notification notification)
        {
            var n = (Notification<TroopsOrder>) notification;
            return n.Object;
        }

        public static NotificationInfoContext.NotificationIconType? GetNotificationIconType(UserReadContext user, Notification notification)
        {
            // Returns null both for a null notification and, at the end, for any type id without a
            // case, so callers must handle a missing icon type.
            if (notification == null) return null;

            // Most movement, trade, purchase and alliance ids share the VariaTypes icon. The user
            // context is read only for QuestCompleted, whose icon depends on the quest's
            // completion conditions.
            switch (notification.TypeId)
            {
                case UiNotificationTypeId.GlobalMissionCompleted:
                case UiNotificationTypeId.RaidStoryCompleted:
                case UiNotificationTypeId.TradingUnitArrivedToMe:
                case UiNotificationTypeId.TradingUnitArrived:
                case UiNotificationTypeId.TradingUnitReturned:
                case UiNotificationTypeId.TradingUnitSent:
                case UiNotificationTypeId.BattleUnitArrivedToMe:
                case UiNotificationTypeId.BattleUnitArrived:
                case UiNotificationTypeId.ReinforcementUnitArrived:
                case UiNotificationTypeId.ReinforcementUnitArrivedToRaidLocation:
                case UiNotificationTypeId.IntelligenceUnitArrived:
                case UiNotificationTypeId.IntelligenceUnitArrivedToUser:
                case UiNotificationTypeId.UnitInBunker:
                case UiNotificationTypeId.UnitReturnedFromBunker:
                case UiNotificationTypeId.ReinforcementWasSentToMe:
                case UiNotificationTypeId.AttackWasSentToMe:
                case UiNotificationTypeId.NickChanged:
                case UiNotificationTypeId.TroopsResurrected:
                case UiNotificationTypeId.ReinforcementArrivedToMe:
                case UiNotificationTypeId.UnitArrivedBack:
                case UiNotificationTypeId.PlayerAttacksEmitter:
                case UiNotificationTypeId.AntigenSent:
                case UiNotificationTypeId.ResourcesSentOnTower:
                case UiNotificationTypeId.GoldMoneySentOnTower:
                case UiNotificationTypeId.GoldMoneyAdded:
                case UiNotificationTypeId.TroopsMutated:
                case UiNotificationTypeId.BlackMarketUnitWasBought:
                case UiNotificationTypeId.BlackMarketDrawingWasBought:
                case UiNotificationTypeId.BlackMarketSkinWasBought:
                case UiNotificationTypeId.BlackMarketCaravansBoostWasBought:
                case UiNotificationTypeId.BlackMarketSkillPointWasBought:
                case UiNotificationTypeId.BlackMarketExtraUsersWasBought:
                case UiNotificationTypeId.BlackMarketItemBought:
                case UiNotificationTypeId.AllianceInviteSent:
			    case UiNotificationTypeId.AllianceInvitationAccepted:
			    case UiNotificationTypeId.AllianceRequestAccepted:
                case UiNotificationTypeId.MineResourcesCollected:
			    case UiNotificationTypeId.PvpQuestCompleted:
                case UiNotificationTypeId.BluelightAdded:
                    return NotificationInfoContext.NotificationIconType.VariaTypes;
                // TournamentCompleted and TournamentBonusCoeffChanged both map to the Tournament
                // icon through separate cases.
                case UiNotificationTypeId.TournamentCompleted:
			        return NotificationInfoContext.NotificationIconType.Tournament;
                case UiNotificationTypeId.MorganaAttacksEmitter:
                    return NotificationInfoContext.NotificationIconType.MorganaAttacks;
                case UiNotificationTypeId.VipActivatorUsed:
                    return NotificationInfoContext.NotificationIconType.VipActivators;
                case UiNotificationTypeId.ResetDailyActivated:
                    return NotificationInfoContext.NotificationIconType.ResetDailyitem;
                case UiNotificationTypeId.CancelUnit:
                    return NotificationInfoContext.NotificationIconType.CancelUnitItem;
                case UiNotificationTypeId.AvatarChanged:
                    return NotificationInfoContext.NotificationIconType.UserAvatar;
                case UiNotificationTypeId.TechnologyResearchCompleted:
                case UiNotificationTypeId.TrainingCompleted:
                case UiNotificationTypeId.InventoryUpgraded:
                case UiNotificationTypeId.InventoryDestroyed:
                    return NotificationInfoContext.NotificationIconType.Object;
                case UiNotificationTypeId.BuildingCompleted:
                    return NotificationInfoContext.NotificationIconType.Building;
                case UiNotificationTypeId.PersonalDailyQuestCompleted:
                case UiNotificationTypeId.AllianceDailyQuestCompleted:
                case UiNotificationTypeId.VipDailyQuestCompleted:
                    return NotificationInfoContext.NotificationIconType.DailyQuest;
                case UiNotificationTypeId.QuestCompleted:
                    return GetQuestIconType(user, notification);
                case UiNotificationTypeId.SkillResearchCompleted:
                    return NotificationInfoContext.NotificationIconType.Skill;
                case UiNotificationTypeId.AllianceMissionStarted:
                    return NotificationInfoContext.NotificationIconType.AllianceMission;
                case UiNotificationTypeId.StaticBonusItemReceived:
                    return NotificationInfoContext.NotificationIconType.StaticBonus;
                case UiNotificationTypeId.FinishConversionJob:
                    return NotificationInfoContext.NotificationIconType.ResourceConversion;
                case UiNotificationTypeId.SuccesfulTeleportation:
                case UiNotificationTypeId.UnsuccesfulTeleportation:
                    return NotificationInfoContext.NotificationIconType.Teleportation;
			    case UiNotificationTypeId.GemActivated:
			    case UiNotificationTypeId.GemCrafting:
                    return NotificationInfoContext.NotificationIconType.Gems;
                case UiNotificationTypeId.TournamentBonusCoeffChanged:
                    return NotificationInfoContext.NotificationIconType.Tournament;
                case UiNotificationTypeId.FreeGiftsSent:
                    return NotificationInfoContext.NotificationIconType.FreeGifts;
                case UiNotificationTypeId.ExpiredEffect:
                    return NotificationInfoContext.NotificationIconType.ExpiredEffect;
            }
            
            return null;
        }

        /// <summary>
        /// Decides a completed quest's icon from its first completion entry only; any later entries
        /// are ignored.
        /// </summary>
        private static NotificationInfoContext.NotificationIconType? GetQuestIconType(UserReadContext user, Notification notification)
        {
            var sourceRef = GetQuestStateRef(notification);
            // A notification without a QuestState payload gives a null ref here, so no icon is
            // chosen.
            if (sourceRef.IsNull) return null;
            
            // A ref that no longer resolves to a quest state gives no icon.
            var source = sourceRef.Get(user);
            if (source == null) return null;
            var completions = source.Completions;
            // Because && binds tighter than ||, this reads "no completions, or the first one has
            // no building, troop or technology condition", and either case means an achievement
            // quest. When completions is non-null, element zero is read without a length check, so
            // at least one entry is expected.
            if (completions == null || completions[0].ByBuilding == null && completions[0].ByTroops == null && completions[0].ByTechnology == null)
                return NotificationInfoContext.NotificationIconType.AchievemetQuest;
            // A building condition wins over troop or technology conditions. The remaining cases,
            // where only ByTroops or ByTechnology is set, fall to Object. For example, ByBuilding
            // null with ByTroops set gives Object.
            if (completions[0].ByBuilding != null) return NotificationInfoContext.NotificationIconType.Building;
            return NotificationInfoContext.NotificationIconType.Object;
        }

        private static void OpenSideMissionsForm()
        {
            int storyId;
            int stepId;
            // GetCurrentStory fills storyId and stepId. If it returns false there is no current
            // story, and the form is not opened.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (!SideMissionContext.GetCurrentStory(user, out storyId, out stepId))
                    return;
            }
            // The out values are used after the read context is closed; only the two ints leave
            // the using block.
            AppViewModel.Forms.Open(FormType.SideMissionForm,
                                    new SideMissionContext.State
                                    {
                                        StoryId = storyId,
                                        StepId = stepId
                                    });
        }

        public static void ClickNotification(Notification notification)
        {
            // Type ids without a case, and the explicit no-op group below, leave the UI unchanged.
            if (notification == null) return;

            switch (notification.TypeId)
            {
                case UiNotificationTypeId.ReinforcementWasSentToMe:
                case UiNotificationTypeId.AttackWasSentToMe:
                    // Incoming reinforcements and attacks open the command center on its
                    // moving-units tab.
                    AppViewModel.Forms.Open(FormType.CommandCenter, new CommandCenterContext.State {TabToOpen = CommandCenterContext.Tab.MovingUnits});
                    break;
                case UiNotificationTypeId.TradingUnitArrivedToMe:
                case UiNotificationTypeId.TradingUnitArrived:
                    // Trading arrivals open mail on the social reports tab, not on a specific
                    // message.
                    AppViewModel.Forms.Open(FormType.MailForm, new MailBaseContext.State(MailBaseContext.Tab.SocialReports));
                    break;
                // These types are handled deliberately as no-ops; none of them is in
                // ClickableNotifications.
                case UiNotificationTypeId.AvatarChanged:
                case UiNotificationTypeId.NickChanged:
                case UiNotificationTypeId.ItemActivated:
                case UiNotificationTypeId.LoyalityPrizeObtained:
                case UiNotificationTypeId.TroopsResurrected:
                case UiNotificationTypeId.UnitArrivedBack:
				    break;
                case UiNotificationTypeId.BattleUnitArrivedToMe:
                case UiNotificationTypeId.BattleUnitArrived:
                case UiNotificationTypeId.ReinforcementArrivedToMe:
                case UiNotificationTypeId.ReinforcementUnitArrivedToRaidLocation:
                case UiNotificationTypeId.IntelligenceUnitArrived:
                case UiNotificationTypeId.IntelligenceUnitArrivedToUser:
                case UiNotificationTypeId.MorganaAttacksEmitter:
                case UiNotificationTypeId.PlayerAttacksEmitter:
                    // Movement, intelligence and emitter-attack notifications carry a Message
                    // payload. A wrong payload type gives a default ref, which OpenUnitReport
                    // stops on if IsNull is set and otherwise fails to resolve to a report.
                    var reportRef = GetMessageRef(notification);
                    OpenUnitReport(reportRef);
                    break;
			    case UiNotificationTypeId.QuestCompleted:
                    // The quest ref is passed as is, without an IsNull check, so the quest info
                    // state receives whatever GetQuestStateRef returned.
                    var sourceRef = GetQuestStateRef(notification);
                    AppViewModel.Forms.Open(FormType.QuestInfoForm, new QuestInfoContext.State(sourceRef));
			        break;
                case UiNotificationTypeId.PersonalDailyQuestCompleted:
                    // Each of the three daily-quest completion types opens the same form and sets
                    // the DailyQuestKind that matches its type.
                    AppViewModel.Forms.Open(FormType.DailyQuestsForm, new DailyQuestsContext.State { Type = DailyQuestKind.Daily });
			        break;
                case UiNotificationTypeId.AllianceDailyQuestCompleted:
                    AppViewModel.Forms.Open(FormType.DailyQuestsForm, new DailyQuestsContext.State { Type = DailyQuestKind.Alliance});
			        break;
                case UiNotificationTypeId.VipDailyQuestCompleted:
                    AppViewModel.Forms.Open(FormType.DailyQuestsForm, new DailyQuestsContext.State { Type = DailyQuestKind.Vip });
			        break;
                case UiNotificationTypeId.RaidStoryCompleted:
                    // Opens the side mission form at the user's current story step, or does
                    // nothing when there is none.
                    OpenSideMissionsForm();
                    break;
                case UiNotificationTypeId.StaticBonusItemReceived:
                    // A static bonus item opens the items form filtered to the black market
                    // miscellaneous category.
                    AppViewModel.Forms.Open(FormType.MyItemsForm, new MyItemsBaseContext.State(Forms.BlackMarket.Categories.MiscItems));
                    break;
            }
        }
    }
}
