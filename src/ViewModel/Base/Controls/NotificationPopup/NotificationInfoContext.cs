/*
 * Fills a notification popup's bindable properties from a Notification and the reading user's
 * state. Set asks NotificationHelper for an icon category, stores it in IconTypeId and hands off
 * to SetInfo. SetInfo switches on that category and calls one filler, which resolves the quest,
 * building, order, skill or black-market item behind the notification and writes text, icon ids
 * and indexes. The field _objectTypeIdTemp is zeroed before the switch, set only by
 * SetObjectNotificationInfo and published to ObjectTypeId afterwards. Other properties are written
 * only by the branch that handles them, so a reused instance keeps earlier values wherever a later
 * notification's branch does not write.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Shop;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Skills;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Users;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Base.Forms.Quests;

namespace Assets.ViewModel.Base.Controls.NotificationPopup
{
    public class NotificationInfoContext : RefreshableContext
    {
        /// <summary>
        /// Output properties for the popup view. Each filler writes only the subset it needs;
        /// nothing else resets them between notifications.
        /// </summary>
        public readonly IntProperty IconTypeId = new IntProperty();
        public readonly IntProperty IconId = new IntProperty();
        public readonly IntProperty VariaIconId = new IntProperty();
        public readonly IntProperty TypeId = new IntProperty();
        public readonly IntProperty Index = new IntProperty();
        public readonly IntProperty IconIndex = new IntProperty();
        public readonly IntProperty InventoryItem = new IntProperty();
        public readonly IntProperty CurrentLevel = new IntProperty();
        public readonly BoolProperty Animation = new BoolProperty();

        public readonly IntProperty ObjectTypeId = new IntProperty();
        public readonly Property<SceneObjectType> ObjectType = new Property<SceneObjectType>();
        public readonly StringProperty DescriptionText = new StringProperty();
        public readonly StringProperty TextureName = new StringProperty();
        /// <summary>
        /// Scratch value for ObjectTypeId during one SetInfo pass. It stays 0 unless an object
        /// notification resolves a scene object type.
        /// </summary>
        private int _objectTypeIdTemp;

        /// <summary>
        /// The int value of each member is what IconTypeId holds, so member order is part of the
        /// data passed to the view (UserAvatar is 0, Object is 1, and so on).
        /// </summary>
        public enum NotificationIconType
        {
            UserAvatar,
            Object,
            VariaTypes,
            AchievemetQuest,
            Skill,
            DailyQuest,
            AllianceMission,
            StaticBonus,
            ResourceConversion,
            Teleportation,
            Gems,
            Tournament,
            VipActivators,
            FreeGifts,
            GemChest,
            MorganaAttacks,
            Building,
            ResetDailyitem,
            ExpiredEffect,
            CancelUnitItem
        }
        /// <summary>
        /// Cast to int into ObjectTypeId. Varia is 0, the same value ObjectTypeId gets when no
        /// object type is resolved at all.
        /// </summary>
        private enum NotificationObjectType
        {
            Varia,
            Technology,
            Troops,
            Inventory
        }

        /// <summary>
        /// Entry point. A null notification or an unresolved icon category returns before any
        /// property, IconTypeId included, is changed.
        /// </summary>
        public void Set(UserReadContext user, Notification notification)
        {
            if (notification == null) return;
            var notificationIconTypeCv = NotificationHelper.GetNotificationIconType(user, notification);
            if (notificationIconTypeCv == null) return;

            // IconTypeId is set before SetInfo runs, so it is updated even when the chosen filler
            // later finds nothing and returns early.
            IconTypeId.Set((int)notificationIconTypeCv);
            SetInfo(user, notification, (NotificationIconType)notificationIconTypeCv);
        }

        /// <summary>
        /// Flags are tested in order Technology, Troop, Inventory, so a type with several flags
        /// gets the first match; a type with none of them falls to Varia.
        /// </summary>
        private static NotificationObjectType? GetNotificationObjectType(SceneObjectType sceneObjectType)
        {
            if (sceneObjectType == null) return null;

            if (sceneObjectType.IsTechnology)
                return NotificationObjectType.Technology;

            if (sceneObjectType.IsTroop)
                return NotificationObjectType.Troops;

            if (sceneObjectType.IsInventoryItem)
                return NotificationObjectType.Inventory;

            return NotificationObjectType.Varia;
        }

        private void SetInfo(UserReadContext user, Notification notification, NotificationIconType notificationIconType)
        {
            // Reset so a previous object notification's classification does not leak into this
            // one.
            _objectTypeIdTemp = 0;
            switch (notificationIconType)
            {
                case NotificationIconType.VariaTypes:
                    SetVariaTypesNotificationInfo(user, notification);
                    break;
                // Avatar notifications show the current user's avatar from AppModel, not one
                // carried by the notification.
                case NotificationIconType.UserAvatar:
                    SetDecription(notification.Message, string.Empty);
                    SetUserAvatar();
                    break;
                case NotificationIconType.GemChest:
                case NotificationIconType.AchievemetQuest:
                    // For these categories, and for Gems below, SetQuestInfo's returned type is
                    // discarded; only its property writes matter.
                    SetQuestInfo(user, notification, notificationIconType);
                    break;
                case NotificationIconType.Object:
                case NotificationIconType.Building:
                    SetObjectNotificationInfo(user, notification, notificationIconType);
                    break;
                case NotificationIconType.DailyQuest:
                    // ObjectId is passed as the quest id fallback used when the notification
                    // carries no quest state reference.
                    SetDailyQuestInfo(user, notification, (int)notification.ObjectId, notification.Message);
                    break;
                case NotificationIconType.Skill:
                    SetSkillInfo(user, notification, notification.Message);
                    break;
                case NotificationIconType.AllianceMission:
                    SetAllianceMissionInfo(user, notification.Message);
                    break;
                case NotificationIconType.StaticBonus:
                    SetStaticBonusInfo(notification, notification.Message);
                    break;
                case NotificationIconType.ResourceConversion:
                case NotificationIconType.MorganaAttacks:
                    DescriptionText.Set(notification.Message);
                    break;
                case NotificationIconType.Teleportation:
                    SetTeleportationInfo(user, notification);
                    break;
                case NotificationIconType.Gems:
                    // A TypeId whose int value is 0 goes through the quest lookup, which sets
                    // IconIndex but neither IconId nor Index because SetQuestIcon has no Gems
                    // case. Any other TypeId shows the message unformatted.
                    if ((int)notification.TypeId == 0)
                        SetQuestInfo(user, notification, notificationIconType);
                    else
                        DescriptionText.Set(notification.Message);
                    break;
                case NotificationIconType.Tournament:
                    SetTournamentBonusCoeffInfo(user, notification);
                    break;
                case NotificationIconType.VipActivators:
                    SetVipActivatorInfo(notification);
                    break;
                case NotificationIconType.FreeGifts:
                    SetDecription(notification.Message, string.Empty);
                    break;
                case NotificationIconType.ResetDailyitem:
                    SetResetDailyItemInfo(notification);
                    break;
                case NotificationIconType.ExpiredEffect:
                    SetExpiredEffectInfo(notification);
                    break;
                case NotificationIconType.CancelUnitItem:
                    SetDecription(notification.Message, string.Empty);
                    break;
            }
            // Published after the switch so every branch, including ones that return early, leaves
            // ObjectTypeId consistent with _objectTypeIdTemp.
            ObjectTypeId.Set(_objectTypeIdTemp);
        }

        private void SetVariaTypesNotificationInfo(UserReadContext user, Notification notification)
        {
            // The varia icon is chosen from the notification type alone, before and independently
            // of which text branch runs.
            SetDescriptionIcon(notification.TypeId);

            switch (notification.TypeId)
            {
                case UiNotificationTypeId.GlobalMissionCompleted:
                    SetGlobalMissiontText(user, notification.Message);
                    break;
                case UiNotificationTypeId.PvpQuestCompleted:
                    SetPvpQuestText(user, notification.Message);
                    break;
                case UiNotificationTypeId.RaidStoryCompleted:
                    SetRaidStoryQuestText(user, notification);
                    break;
                default:
                    SetDecription(notification.Message, string.Empty);
                    break;
            }
        }

        /// <summary>
        /// Only the five listed type ids resolve an object. Any other TypeId leaves sceneObjectType
        /// null, so the method returns and ObjectTypeId stays 0.
        /// </summary>
        private void SetObjectNotificationInfo(UserReadContext user, Notification notification, NotificationIconType notificationIconType)
        {
            SceneObjectType sceneObjectType = null;
            switch (notification.TypeId)
            {
                case UiNotificationTypeId.BuildingCompleted:
                    sceneObjectType = SetBuildingInfo(user, notification, (int)notification.ObjectId, notification.Message);
                    break;
                case UiNotificationTypeId.TrainingCompleted:
                    sceneObjectType = SetOrderInfo(user, notification, notification.Message);
                    break;
                case UiNotificationTypeId.TechnologyResearchCompleted:
                    sceneObjectType = SetTechnologyInfo(user, notification, notification.Message);
                    break;
                case UiNotificationTypeId.InventoryUpgraded:
                case UiNotificationTypeId.InventoryDestroyed:
                    sceneObjectType = SetInventoryInfo(user, notification, notification.Message);
                    break;
                case UiNotificationTypeId.QuestCompleted:
                    // QuestCompleted passes the icon category through, so SetQuestIcon takes its
                    // Building/Object branch and sets ObjectType, Index and CurrentLevel from the
                    // quest.
                    sceneObjectType = SetQuestInfo(user, notification, notificationIconType);
                    break;
            }
            if (sceneObjectType == null) return;

            // The resolved type decides the view's object layout. For troops, Index is overwritten
            // after SetOrderInfo has already set the same value.
            var notificationObjectTypeCv = GetNotificationObjectType(sceneObjectType);
            if (notificationObjectTypeCv == null) return;

            var notificationObjectType = (int)notificationObjectTypeCv;
            _objectTypeIdTemp = notificationObjectType;
            // For troops, Index is taken from the troop type id passed to GetTroopType.
            if (notificationObjectTypeCv == NotificationObjectType.Troops)
                Index.Set((int)TroopsItemHelper.GetTroopType(sceneObjectType.Id));
        }

        private void SetUserAvatar()
        {
            var userNote = AppModel.UserNotes[AppModel.UserId];
            TextureName.Set(AvatarHelper.GetAvatarString(userNote));
        }

        /// <summary>
        /// With an empty name the text is used as is, without string.Format, so braces in a plain
        /// message need no escaping. With a name, text "Built {0}" and name "Farm" give "Built
        /// Farm".
        /// </summary>
        private void SetDecription(string text, string name)
        {
            var filledText = name.Equals(string.Empty) ? text : string.Format(text, name);
            DescriptionText.Set(filledText);
        }

        /// <summary>
        /// Name fills {0} and level fills {1}. For example, "{0} reached level {1}" with "Mine" and
        /// 3 gives "Mine reached level 3".
        /// </summary>
        private void SetDecription(string text, string name, int level)
        {
            DescriptionText.Set(string.Format(text, name, level));
        }

        /// <summary>
        /// The typeId argument is used only when the notification has no scene object reference, to
        /// look the building up in the user's sector instead.
        /// </summary>
        private SceneObjectType SetBuildingInfo(UserReadContext user, Notification notification, int typeId, string text)
        {
            var sceneObjectRef = NotificationHelper.GetSoRef(notification);

            var sceneObject = sceneObjectRef.IsNull
                ? user.Sector.GetBuilding(typeId)
                : sceneObjectRef.Get(user);

            if (sceneObject == null) return null;

            ObjectType.Set(sceneObject.Type);
            var level = BuildingFormatHelper.GetBuildingPreviewLevel(sceneObject);
            CurrentLevel.Set(level);
            // Animation mirrors the user's animation setting at the moment the notification is
            // shown.
            Animation.Set(AppModel.Settings.AnimationEnabled == SettingState.Enabled);
            // Index gets the building's TypeId, while CurrentLevel gets the preview level computed
            // above.
            Index.Set(sceneObject.TypeId);

            // The text uses the object's actual Level for {1}, which can differ from the preview
            // level stored in CurrentLevel.
            DescriptionText.Set(string.Format(text, sceneObject.Type.Name, sceneObject.Level));
            return sceneObject.Type;
        }

        /// <summary>
        /// A technology notification needs a scene object reference; there is no fallback lookup,
        /// and a null reference yields null, leaving ObjectTypeId at 0.
        /// </summary>
        private SceneObjectType SetTechnologyInfo(UserReadContext user, Notification notification, string text)
        {
            var sceneObjectRef = NotificationHelper.GetSoRef(notification);
            if (sceneObjectRef.IsNull) return null;
            var technology = sceneObjectRef.Get(user);
            SetDecription(text, technology.Type.Name);
            ObjectType.Set(technology.Type);
            return technology.Type;
        }

        private SceneObjectType SetInventoryInfo(UserReadContext user, Notification notification, string text)
        {
            var sceneObjectRef = NotificationHelper.GetSoRef(notification);
            if (sceneObjectRef.IsNull) return null;
            var inventoryItem = sceneObjectRef.Get(user);
            // The displayed name comes from static data looked up by TypeId, while the returned
            // type, used for classification, is the item's own Type.
            var inventoryItemType = StaticData.GetObjectType(inventoryItem.TypeId);

            // Upgrades also format the item's construction level into {1}; destruction shows only
            // the name.
            if (notification.TypeId == UiNotificationTypeId.InventoryUpgraded)
                SetDecription(text, inventoryItemType.Name, inventoryItem.ConstructionInfo.Level);
            else
                SetDecription(text, inventoryItemType.Name);

            InventoryItem.Set(inventoryItem.TypeId);

            return inventoryItem.Type;
        }

        /// <summary>
        /// The trained unit's type is read from static data by the order's TypeId. Index is set to
        /// its troop type here, before SetObjectNotificationInfo classifies it.
        /// </summary>
        private SceneObjectType SetOrderInfo(UserReadContext user, Notification notification, string text)
        {
            var orderRef = NotificationHelper.GetOrderRef(notification);
            if (orderRef.IsNull) return null;
            var order = orderRef.Get(user);
            var objectType = StaticData.GetObjectType(order.TypeId);
            SetDecription(text, objectType.Name);
            Index.Set((int)TroopsItemHelper.GetTroopType(objectType.Id));
            ObjectType.Set(objectType);
            return objectType;
        }

        /// <summary>
        /// Returns silently without a skill reference, leaving text and icon unchanged.
        /// </summary>
        private void SetSkillInfo(UserReadContext user, Notification notification, string text)
        {
            var skillRef = NotificationHelper.GetSkillRef(notification);
            if (skillRef.IsNull) return;
            var skill = skillRef.Get(user);
            SetDecription(text, skill.SkillType.Name, skill.ConstructionInfo.Level);
            int iconId;
            // The icon id is tried first from UnityIcon, then from IconUrl. If neither parses as
            // an int, IconId keeps its previous value.
            if (int.TryParse(skill.SkillType.UnityIcon, out iconId))
                IconId.Set(iconId);
            else if (int.TryParse(skill.SkillType.IconUrl, out iconId))
                IconId.Set(iconId);
        }

        /// <summary>
        /// With no alliance or no current mission nothing is set, not even the description.
        /// </summary>
        private void SetAllianceMissionInfo(UserReadContext user, string text)
        {
            if (!user.Alliance.HasAlliance) return;
            var missionPrototype = user.Alliance.Missions.GetCurrentMission();
            if (missionPrototype == null) return;
            DescriptionText.Set(text);
            TextureName.Set(AllianceMissionsHelper.GetBannerPreviewName(missionPrototype.StatsType));
        }

        private void SetStaticBonusInfo(Notification notification, string text)
        {
            if (notification == null) return;
            // ObjectId is read as a black-market item id. The matching static bonus type's int
            // value becomes IconId, and a null bonus type leaves everything unchanged.
            var staticBonusType = BlackMarketItemHelper.GetStaticBonusType((BlackMarketItemId)(int)notification.ObjectId);
            if (staticBonusType == null) return;
            DescriptionText.Set(text);
            IconId.Set((int)staticBonusType);
        }

        private SceneObjectType SetQuestInfo(UserReadContext user, Notification notification, NotificationIconType notificationIconType)
        {
            // Quest state comes from the notification's reference when present, otherwise from the
            // user's quests by ObjectId; either can yield null, which ends the method with null.
            var questStateRef = NotificationHelper.GetQuestStateRef(notification);

            var questState = questStateRef.IsNull
                ? user.Quests.GetStateById((int)notification.ObjectId)
                : questStateRef.Get(user);

            if (questState == null) return null;

            // The required scene object may be absent; its type is then null both in the title
            // lookup and in the returned value.
            var sceneObject = RequiredSceneObjectHelper.GetRequiredSceneObject(user, questState);
            var quest = user.Quests[questState.QuestId];
            var sceneObjectType = sceneObject != null ? sceneObject.Type : null;

            // Icon properties are written before the description, so they are set even if the text
            // formatting below throws.
            SetQuestIcon(user, questState, notificationIconType);

            // The message's {0} receives the quest title.
            DescriptionText.Set(
                string.Format(
                    notification.Message,
                    QuestsHelper.GetQuestTitle(quest, questState, sceneObjectType, false))
                );

            return sceneObjectType;
        }

        /// <summary>
        /// Uses the same two-way quest state lookup as SetQuestInfo but formats only the quest name
        /// and sets no icon.
        /// </summary>
        private void SetRaidStoryQuestText(UserReadContext user, Notification notification)
        {
            var questStateRef = NotificationHelper.GetQuestStateRef(notification);

            var questState = questStateRef.IsNull
                ? user.Quests.GetStateById((int)notification.ObjectId)
                : questStateRef.Get(user);

            if (questState == null) return;

            var quest = user.Quests[questState.QuestId];
            DescriptionText.Set(
                string.Format(
                    notification.Message,
                    quest.Name)
                );
        }

        /// <summary>
        /// Unlike the other quest fillers, this has no ObjectId fallback: a missing reference ends
        /// the method with nothing set.
        /// </summary>
        private void SetTournamentBonusCoeffInfo(UserReadContext user, Notification notification)
        {
            var questStateRef = NotificationHelper.GetQuestStateRef(notification);
            if (questStateRef.IsNull) return;
            var questState = questStateRef.Get(user);
            var quest = user.Quests[questState.QuestId];
            if (quest == null) return;
            var pointsToBonusCoeffCv = TournamentHelper.GetPointsToBonusCoeff(user, questState);

            if (pointsToBonusCoeffCv == null) return;

            var pointsToBonusCoeff = (double)pointsToBonusCoeffCv;

            // The coefficient is formatted as a double into {0} with default formatting for the
            // current culture.
            DescriptionText.Set(
                string.Format(
                    notification.Message,
                    pointsToBonusCoeff)
                );

            // TypeId is set only for quests with statistics weights; otherwise it keeps whatever
            // an earlier notification left.
            if (quest.StatisticsWeights == null || quest.StatisticsWeights.Count == 0)
                return;

            TypeId.Set(TournamentHelper.GetTournamentType(quest));
        }

        /// <summary>
        /// The quest state comes from the user's current PvP global event, not from the
        /// notification, so only the message text is taken from the notification.
        /// </summary>
        private void SetPvpQuestText(UserReadContext user, string text)
        {
            var questState = user.GlobalEvents.PvP;
            if (questState == null) return;
            var quest = user.Quests[questState.QuestId];
            DescriptionText.Set(
                string.Format(
                    text,
                    quest.Name)
                );
        }

        /// <summary>
        /// Like SetPvpQuestText, but the quest comes from the user's current global mission event.
        /// </summary>
        private void SetGlobalMissiontText(UserReadContext user, string text)
        {
            var questState = user.GlobalEvents.GlobalMission;
            if (questState == null) return;
            var quest = user.Quests[questState.QuestId];
            DescriptionText.Set(
                string.Format(
                    text,
                    quest.Name)
                );
        }

        private void SetDailyQuestInfo(UserReadContext user, Notification notification, int questId, string text)
        {
            var questStateRef = NotificationHelper.GetQuestStateRef(notification);

            var questState = questStateRef.IsNull
               ? user.Quests.GetStateById(questId)
               : questStateRef.Get(user);

            if (questState == null) return;

            // Static daily quest descriptions are keyed relative to DailyQuestsMinPrototypeId; for
            // example, with a minimum of 1000, prototype 1003 matches QuestId 3. SingleOrDefault
            // throws if more than one description matches.
            var dailyQuest = StaticData.Current.DailyQuestData.QuestDescriptions
                .SingleOrDefault(q => q.QuestId == questState.PrototypeId - StaticData.DailyQuestsMinPrototypeId);

            if (dailyQuest == null) return;

            DescriptionText.Set(string.Format(text, dailyQuest.Name));

            // Both values are shifted down by one: DailyQuestTypeId 1 gives IconId 0, and Rareness
            // 2 gives Index 1.
            IconId.Set(dailyQuest.DailyQuestTypeId - 1);

            Index.Set((int)dailyQuest.Rareness - 1);
        }

        /// <summary>
        /// Returns before writing anything if the quest is not found, so IconIndex is also left
        /// unchanged in that case.
        /// </summary>
        private void SetQuestIcon(UserReadContext user, QuestState questState, NotificationIconType notificationIconType)
        {
            var questCompletion = questState.Completions;

            var quest = user.Quests[questState.QuestId];
            if (quest == null) return;

            switch (notificationIconType)
            {
                case NotificationIconType.AchievemetQuest:
                    IconId.Set(QuestsHelper.GetQuestIconId(questState));
                    Index.Set((int)QuestItemHelper.GetQuestCategoryIconType(user, quest, questState));
                    break;
                case NotificationIconType.Building:
                case NotificationIconType.Object:
                    // In this branch the quest's icon id doubles as a scene object type id for the
                    // static data lookup.
                    var sceneObjectType = StaticData.GetObjectType(QuestsHelper.GetQuestIconId(questState));
                    // Only the first completion is read, so this branch expects at least one
                    // completion. A completion without ByBuilding counts as level 0.
                    var level = questCompletion[0].ByBuilding == null ? 0 : questCompletion[0].ByBuilding.Level;
                    var currentLevel = BuildingFormatHelper.GetBuildingPreviewLevel(sceneObjectType, level);

                    ObjectType.Set(sceneObjectType);
                    Index.Set(sceneObjectType.Id);
                    CurrentLevel.Set(currentLevel);

                    break;
            }
            // Set for every icon category, including ones that match no case above, such as
            // GemChest and Gems.
            IconIndex.Set((int)QuestItemHelper.GetQuestCategoryIconType(user, quest, questState));
        }

        /// <summary>
        /// Maps the notification type to the varia description icon via NotificationHelper.
        /// </summary>
        private void SetDescriptionIcon(UiNotificationTypeId notificationTypeId)
        {
            VariaIconId.Set((int)NotificationHelper.GetDescriptionIconIndex(notificationTypeId));
        }

        /// <summary>
        /// Successful teleports get IconId 0 and the user's current map position in {0};
        /// unsuccessful ones get IconId 1 and the raw message. Other type ids set nothing.
        /// </summary>
        private void SetTeleportationInfo(UserReadContext user, Notification notification)
        {
            if (notification == null) return;

            switch (notification.TypeId)
            {
                case UiNotificationTypeId.SuccesfulTeleportation:
                    IconId.Set(0);
                    DescriptionText.Set(
                        string.Format(
                            notification.Message,
                            LocationsHelper.GetMapPosString(user.MapPos)));
                    break;
                case UiNotificationTypeId.UnsuccesfulTeleportation:
                    IconId.Set(1);
                    DescriptionText.Set(
                        notification.Message);
                    break;
            }
        }

        private void SetResetDailyItemInfo(Notification notification)
        {
            // ObjectId is read as a black-market item id; items without ResetDaily data set
            // nothing.
            var blackmarketItem = StaticData.Current.BlackMarketData.GetType((int)notification.ObjectId);
            if (blackmarketItem == null || blackmarketItem.ResetDaily == null) return;
            // DailyQuestKind is shifted down by one, so kind 1 gives IconId 0.
            IconId.Set((int)blackmarketItem.ResetDaily.DailyQuestKind - 1);
            SetDecription(notification.Message, string.Empty);
        }

        private void SetVipActivatorInfo(Notification notification)
        {
            var blackmarketItem = StaticData.Current.BlackMarketData.GetType((int)notification.ObjectId);
            if (blackmarketItem == null) return;
            // IconId is the item id offset by 500, so an item with Id 503 gives IconId 3.
            IconId.Set(blackmarketItem.Id - 500);
            SetDecription(notification.Message, string.Empty);
        }

        /// <summary>
        /// Items without effect data set nothing. Otherwise IconId gets the effect type and
        /// IconIndex is derived from the item id.
        /// </summary>
        private void SetExpiredEffectInfo(Notification notification)
        {
            var blackmarketItem = StaticData.Current.BlackMarketData.GetType((int)notification.ObjectId);
            if (blackmarketItem == null || blackmarketItem.EffectData == null) return;

            IconId.Set((int)blackmarketItem.EffectData.TypeId);
            IconIndex.Set(TrophyHelper.GetAutoMoveTroopsBunkerIconId((BlackMarketItemId)blackmarketItem.Id));
            // The auto-move-troops-bunker effect uses a fixed localized string instead of the
            // notification's message; all other effects show the message unformatted.
            var text = blackmarketItem.EffectData.TypeId == EffectTypeId.UserAutoMoveTroopsBunker
                ? Localizer.Instance.Localize("ui-notification-expiredEffect-autoMoveTroopsBunker")
                : notification.Message;
            SetDecription(text, string.Empty);
        }
    }
}
