/*
 * Turns one trophy description (a Parameters record) into a flat set of bindable display
 * properties for a single reward item in the UI, and reacts to clicks on that item. Set stores the
 * parameters, picks a per-kind handler from the trophy type, and the handler fills values, titles,
 * info text, icon indexes and visibility flags; most kinds then pass through a shared
 * quantity-visibility rule and a background choice. Gem chest and gem handlers also record chest
 * data and a callback that OnClick later uses to open chests, invoke the gem selection, or open
 * the unit info form for troops. The protected virtual handlers let derived item contexts change
 * single kinds without repeating the dispatch.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Assets.Dependencies.Utility;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.Gems;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Base.Forms.UnitInfo;
using Assets.ViewModel.Base.Popups;
using Parameters = Assets.ViewModel.Base.Forms.Questinfo.Trophies.Parameters;
using Types = Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types;

namespace Assets.ViewModel.Base.Controls.TrophyItems
{
    /// <summary>
    /// Implements ISettableContext2 through Set, so the item is filled from a user read context
    /// plus one Parameters record and can be refilled with a new record later.
    /// </summary>
    public class TrophyItemRegularContext : SimpleContext, ISettableContext2<Parameters>
    {
        /// <summary>
        /// Assigned only by the Gem branch of SetGemItem and invoked by OnClick for Gem trophies,
        /// with the gem's id, type and level.
        /// </summary>
        public Action<long, int, int> OnGemSelectedAction;
        /// <summary>
        /// ChestId, ChestCount and GemChestCantBeOpen are written only for GemChest trophies and
        /// read by OnClick, which uses them when the player confirms opening.
        /// </summary>
        protected int ChestId;
        protected int ChestCount;
        protected bool GemChestCantBeOpen;
        /// <summary>
        /// The last non-null record passed to Set; every handler reads from it, so it must be
        /// assigned before dispatch.
        /// </summary>
        protected Parameters Params;

        public TrophyItemRegularContext()
        {
        }

        public readonly BoolProperty TopIndexVisibility = new BoolProperty(false);
        /// <summary>
        /// Set by most handlers from Params.Weight; handlers that do not assign it, such as the
        /// sector teleport one, leave the value from an earlier Set.
        /// </summary>
        public long Weight { get; protected set; }
        public readonly BoolProperty TitleVisibility = new BoolProperty(false);
        public readonly BoolProperty ShowDescription = new BoolProperty();
        public readonly BoolProperty GemChestBonus = new BoolProperty();
        public readonly BoolProperty ShowQuantity = new BoolProperty(true);
        public readonly BoolProperty ShowTopIndex = new BoolProperty(true);
        public readonly BoolProperty ShowQuantityForTournament = new BoolProperty(false);
        public readonly IntProperty GemActivationStateId = new IntProperty();
        public readonly IntProperty IconIndex = new IntProperty();
        public readonly IntProperty TrophyType = new IntProperty();
        public readonly IntProperty ResourceType = new IntProperty();
        public readonly IntProperty TroopsType = new IntProperty();
        public readonly IntProperty TimeBoostType = new IntProperty();
        public readonly IntProperty TroopBoostType = new IntProperty();
        public readonly IntProperty RatingType = new IntProperty();
        public readonly IntProperty ResourceBoostType = new IntProperty();
        public readonly IntProperty TroopKindId = new IntProperty();
        public readonly IntProperty VipIndex = new IntProperty();
        public readonly IntProperty PointsQuantity = new IntProperty();
        public readonly IntProperty TournamentTypeId = new IntProperty();
        public readonly IntProperty SectorTeleportTypeId = new IntProperty();
        public readonly IntProperty UpgradePackTypeId = new IntProperty();
        public readonly IntProperty Count = new IntProperty();
        public readonly IntProperty InventoryItem = new IntProperty();
        public readonly IntProperty BackgroundTypeId = new IntProperty();

        public readonly StringProperty Value = new StringProperty();
        public readonly StringProperty ItemsQuantity = new StringProperty();
        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty Info = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly StringProperty GlobalMissionIconUrl = new StringProperty();
        public readonly StringProperty GemsLevel = new StringProperty();
        public readonly StringProperty Duration = new StringProperty();

        public readonly IntProperty KeyRace = new IntProperty();
        public readonly IntProperty KeyRarity = new IntProperty();
        public readonly IntProperty ChestRarity = new IntProperty();
        public readonly IntProperty ChestTier = new IntProperty();

        /// <summary>
        /// Nested gem context filled for Gem trophies; its Id, TypeId and Level are what OnClick
        /// hands to the gem callback.
        /// </summary>
        public GemContext GemControl = new GemContext();

        [SuppressMessage("Gameplay.CSharp.Mvvm.Rules", "GP1009:Save nested contexts.")]
        public virtual void Set(UserReadContext user, Parameters value)
        {
            // A null record leaves every property and the stored Params unchanged.
            if (value == null)
                return;

            // Stored first because every Set* handler reads Params instead of taking the record as
            // an argument.
            Params = value;
            Count.Set((int)Params.Count);
            TrophyType.Set((int)value.Trophy);
            // Default quantity visibility; CheckTopIndexVisibility may switch it off again after
            // the handler runs.
            ShowQuantity.Set(Params.Count > 0);
            // Each case routes a group of trophy kinds to one handler; kinds not listed fall
            // through with only Count, TrophyType and ShowQuantity set before the shared steps
            // below.
            switch (value.Trophy)
            {
                case Types.Resources:
                    SetResourceItem();
                    break;
                case Types.Troops:
                    SetTroopItem();
                    break;
                case Types.Rating:
                    SetRatingItem();
                    break;
                case Types.Gem:
                case Types.GemChest:
                case Types.GemRemoval:
                case Types.GemSlotKey:
                    SetGemItem();
                    break;
                case Types.ResourceBoost:
                case Types.TimeBoost:
                case Types.TroopsBoost:
                case Types.ConsumptionReduce:
                    SetBoostItem();
                    break;
                case Types.Worker:
                case Types.VipActivator:
                case Types.VipPointsItem:
                case Types.ConstructionBlocks:
                case Types.Robberies:
                case Types.TemporalWorker:
                    SetVipItem();
                    break;
                case Types.Experience:
                case Types.SkillPoints:
                case Types.Antigen:
                case Types.VipPoints:
                    SetPointsItem();
                    break;
                case Types.GlobalQuestBonus:
                case Types.PvpPoints:
                case Types.TournamentPoints:
                    SetGlobalEventTrophy(user);
                    break;
                case Types.SectorTeleport:
                    SetSectorTeleportItem();
                    break;
                case Types.UpgradePack:
                    SetUpgradePackItem();
                    break;
                case Types.InventoryItem:
                case Types.InventoryChest:
                    SetInventoryItem();
                    break;
                case Types.InventoryKey:
                    SetInventoryKey();
                    break;
                case Types.DiscardSkill:
                    SetDiscardSkillItem();
                    break;
                case Types.SectorUpgradeItem:
                    SetSectorUpgradeItem();
                    break;
                case Types.ResetDaily:
                    SetResetDailyItem();
                    break;
                case Types.CancelUnitItem:
                    SetCancelUnitItem();
                    break;
                case Types.AutoMoveTroopsBunkerItem:
                    SetAutoMoveTroopsBunkerItem();
                    break;
                case Types.AdditionalRaidLocationsItem:
                    SetAdditionalRaidLocationsItem();
                    break;
                case Types.IncreasePowerItem:
                    SetIncreasePowerItem();
                    // Returns rather than breaks, so increase-power items skip
                    // CheckTopIndexVisibility and SetBackgroundTypeId and keep the quantity flag
                    // and background from earlier state.
                    return;
            }

            // Runs after the handler so the quantity rule sees the final trophy kind; the
            // background id is set last for every kind that reaches here.
            CheckTopIndexVisibility(value.Trophy);
            SetBackgroundTypeId();
        }

        protected virtual void SetIncreasePowerItem()
        {
            ItemsQuantity.Set(Params.Count);
            // DoubleValue is shown as a localized percentage with a leading plus sign, the item
            // count goes to ItemsQuantity, and the duration in seconds becomes a short date-time
            // string.
            Value.SetWithFormat("+{0}", Localizer.Instance.Localize("forms-global-variableWithPercentage", Params.DoubleValue));
            // TypeId is read as a black market item id to pick the icon.
            IconIndex.Set(BlackMarketItemHelper.GetIncreasePowerIconIndex((BlackMarketItemId) Params.TypeId));
            Info.Set(Params.StringValue);
            Duration.Set(FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(Params.Duration), DateFormatModes.Short, false, false, false, false));
            // The tournament quantity badge appears only for two or more items.
            ShowQuantityForTournament.Set(Params.Count > 1);
        }

        protected virtual void SetResourceItem()
        {
            SetResourceItemParameters();
            var resDesc = GetResourcesDescription(Params.Resource);
            Description.Set(resDesc);
            // Math.Round here uses the default to-even midpoint rule, so 2.5 becomes 2 in the info
            // text, while SetResourceItemParameters rounds the same value away from zero for
            // Value.
            SetResourcesInfo(resDesc, Math.Round(Params.DoubleValue), Params.Count);
        }

        /// <summary>
        /// Maps a resource type to its localized display name; black crystals use the black market
        /// tab name, and any type not listed gives an empty string.
        /// </summary>
        protected static string GetResourcesDescription(ResourceTypeId typeId)
        {
            switch (typeId)
            {
                case ResourceTypeId.Money:
                    return Localizer.Instance.Localize("forms-radar-resourceType-money");
                case ResourceTypeId.Uranium:
                    return Localizer.Instance.Localize("forms-radar-resourceType-uranium");
                case ResourceTypeId.Titanite:
                    return Localizer.Instance.Localize("forms-radar-resourceType-titanite");
                case ResourceTypeId.GoldMoney:
                    return Localizer.Instance.Localize("forms-radar-resourceType-goldMoney");
                case ResourceTypeId.BlackCrystals:
                    return Localizer.Instance.Localize("forms-blackMarket-protoCrystalsTabName");
                case ResourceTypeId.Biochips:
                    return Localizer.Instance.Localize("forms-radar-resourceType-biochips");
                case ResourceTypeId.ConstructionItems:
                    return Localizer.Instance.Localize("forms-radar-resourceType-constructionItems");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Keeps quantity visible only for trophy kinds listed in Trophies.ItemsWithTopIndex or for
        /// resources with a count of at most one; every other kind hides it. For example, resources
        /// with Count 3 that are not in that list end with ShowQuantity false even though Set first
        /// turned it on.
        /// </summary>
        protected virtual void CheckTopIndexVisibility(Types trophyType)
        {
            if ((Trophies.ItemsWithTopIndex.Length > 0 && Trophies.ItemsWithTopIndex.Contains(trophyType)) ||
                (trophyType == Types.Resources && Params.Count <= 1))
                return;
            ShowQuantity.Set(false);
        }

        /// <summary>
        /// Base version builds the info text from the resource name and the rounded amount only;
        /// the count is passed so overriding handlers can include it.
        /// </summary>
        protected virtual void SetResourcesInfo(string resource, double value, long count)
        {
            Info.SetLocalizedValue("controls-trophyItem-resourceInfo", resource, value);
        }

        protected virtual void SetResourceItemParameters()
        {
            // Rounds half away from zero, so 2.5 shows as 3 and -2.5 as -3, before formatting.
            var roundedValue = (long) Math.Round(Params.DoubleValue, MidpointRounding.AwayFromZero);
            // Gold money is always shown as the full invariant number; other resources go through
            // GetFormatedValue and may be shortened to thousands.
            Value.Set(Params.Resource != ResourceTypeId.GoldMoney
                ? GetFormatedValue(roundedValue)
                : roundedValue.ToString(CultureInfo.InvariantCulture));
            ShowTopIndex.Set(Params.Count > 0);
            ShowQuantityForTournament.Set(Params.Count > 0);
            ResourceType.Set((int) Params.Resource);
            // Title keeps the unrounded DoubleValue, unlike Value.
            Title.Set(Params.DoubleValue);
            ItemsQuantity.Set(GetFormatedValue(Params.Count));
            Weight = Params.Weight;
        }

        protected virtual void SetTroopItem()
        {
            // For troops the unit count is the main value, while the troop type id drives both the
            // icon and the name lookups.
            Value.Set(GetFormatedValue(Params.Count));
            var troopType = (int) Params.Troop;
            TroopsType.Set(troopType);
            IconIndex.Set((int) TroopsItemHelper.GetTroopType(troopType));
            Title.Set(TrophyHelper.SetName(Types.Troops, (int) Params.Troop, Params.Count));
            TitleVisibility.Set(true);
            // Info repeats the title text that was built from the troop type and count just above.
            Info.Set(Title.Value);
            Description.Set(StaticData.GetObjectType((int) Params.Troop).Name);
            TroopKindId.Set(TrophyHelper.GetTroopKingId((int) Params.Troop));
            Weight = Params.Weight;
        }

        protected virtual void SetGlobalEventTrophy(UserReadContext user)
        {
            // Starts from an empty description and a fresh QuestState; PvpPoints keeps that fresh
            // state and supplies its own description, while the other two kinds replace the state.
            var description = string.Empty;
            QuestState globalMission = new QuestState();

            // Whether a tournament type was supplied; it gates the TournamentPoints case and the
            // tournament icon at the end.
            bool useTournament = Params.TournamentType != null;
            switch (Params.Trophy)
            {
                case Types.PvpPoints:
                    description = Localizer.Instance.Localize("forms-battleResult-trophy-pvpPoints");
                    break;
                case Types.GlobalQuestBonus:
                    globalMission = user.GlobalEvents.GlobalMission;
                    break;
                case Types.TournamentPoints:
                    // Tournament points without a tournament type leave every property untouched.
                    if (!useTournament)
                        return;
                    globalMission = TournamentHelper.GetTournament(user, Params.TournamentType.Value);
                    TournamentTypeId.Set((int) Params.TournamentType.Value);
                    break;
            }

            // A missing global mission or tournament state stops before any property is set.
            if (globalMission == null)
                return;
            if (string.IsNullOrEmpty(description))
                description = GlobalEventsHelper.GetBonusName(user, globalMission);

            Description.Set(description);
            Value.Set(GetFormatedValue(Params.Count));
            TitleVisibility.Set(true);
            Weight = Params.Weight;
            // The icon URL comes from the user's quest with the mission's quest id; if that quest
            // is not found, the icon URL and tournament icon are left unset while the texts above
            // are already filled.
            var quest = user.Quests[globalMission.QuestId];
            if (quest == null)
                return;
            GlobalMissionIconUrl.Set(quest.GlobalMissionBonusIconUrl);

            if (!useTournament)
                return;
            // The tournament icon colour is set whenever a tournament type was supplied, whatever
            // the trophy kind.
            IconIndex.Set(TournamentHelper.GetTournamentIconColorIndex(Params.TournamentType.Value));
        }

        protected virtual void SetPointsItem()
        {
            // Only the per-kind texts differ; every points kind then shows DoubleValue rather than
            // Count as its value.
            switch (Params.Trophy)
            {
                case Types.Experience:
                    Description.SetLocalizedValue("forms-battleResult-trophy-experiance");
                    Info.SetLocalizedValue("popups-sessionChestLoyaltyPopup-trophyItemInfo-experience",
                        Params.DoubleValue);
                    break;
                case Types.Antigen:
                    Description.SetLocalizedValue("forms-battleResult-trophy-antigen");
                    break;
                case Types.SkillPoints:
                    Info.SetLocalizedValue("forms-blackMarket-protoCrystals-skillPoint");
                    break;
                case Types.VipPoints:
                    Info.SetLocalizedValue("popups-sessionChestLoyaltyPopup-trophyItemInfo-vipPoints",
                        Params.DoubleValue);
                    break;
            }

            Value.Set(GetFormatedValue(Params.DoubleValue));
            // The name is built with no sub-type id, from the trophy kind and the points amount.
            Title.Set(TrophyHelper.SetName(Params.Trophy, null, Params.DoubleValue));
            TitleVisibility.Set(true);
            Weight = Params.Weight;
        }

        public virtual void SetSectorTeleportItem()
        {
            // Directed teleports map to id 1 and random ones to 0, and the same localized text
            // fills both Info and Description.
            SectorTeleportTypeId.Set(Params.SectorTeleportDirectedType ? 1 : 0);
            Value.Set(GetFormatedValue(Params.Count));
            if (Params.SectorTeleportDirectedType)
            {
                Info.SetLocalizedValue("controls-trophyItem-directedSectorTeleportInfo");
                Description.SetLocalizedValue("controls-trophyItem-directedSectorTeleportInfo");
            }
            else
            {
                Info.SetLocalizedValue("controls-trophyItem-randomSectorTeleportInfo");
                Description.SetLocalizedValue("controls-trophyItem-randomSectorTeleportInfo");
            }

            TitleVisibility.Set(true);
        }

        public virtual void SetUpgradePackItem()
        {
            UpgradePackTypeId.Set((int) BlackMarketItemHelper.GetBlackMarketPackIconType(Params.PackType));
            // Value is the total amount of all packs: for example 3 packs of 10 each show as 30.
            Value.Set(GetFormatedValue(Params.Count * Params.DoubleValue));
            var text = TrophyHelper.GetUpgradePackDescription(Params.PackType);
            Info.Set(text);
            Description.Set(text);
            TitleVisibility.Set(true);
        }

        protected virtual void SetVipItem()
        {
            // Default value for every VIP-group kind; the VipActivator and ConstructionBlocks
            // cases overwrite it below.
            Value.Set(GetFormatedValue(Params.Count));
            switch (Params.Trophy)
            {
                case Types.VipPointsItem:
                    // For VIP point items DoubleValue is the points per item and picks the VIP
                    // icon variant, while Count is the number of items.
                    VipIndex.Set(TrophyHelper.GetVipPointsType((int) Params.DoubleValue));
                    PointsQuantity.Set((int) Params.DoubleValue);
                    Title.Set(TrophyHelper.SetName(Params.Trophy, null, Params.DoubleValue));
                    TitleVisibility.Set(true);
                    Info.SetLocalizedValue("popups-sessionChestLoyaltyPopup-trophyItemInfo-vipPoints", Params.Count);
                    ItemsQuantity.Set(GetFormatedValue(Params.Count));
                    Value.Set(GetFormatedValue(Params.Count));
                    break;
                case Types.VipActivator:
                    ShowQuantityForTournament.Set(Params.Count > 1);
                    VipIndex.Set(TrophyHelper.GetVipActivatorType((int) Params.DoubleValue));
                    // DoubleValue is the activator's duration in seconds; the title uses the full
                    // time format and Value the shorter period string.
                    Title.Set(GetTimeString(Params.DoubleValue, false));
                    ItemsQuantity.Set(GetFormatedValue(Params.Count));
                    Value.Set(BlackMarketItemHelper.GetUsualPeriodString(TimeSpan.FromSeconds(Params.DoubleValue)));
                    TitleVisibility.Set(true);
                    Info.SetLocalizedValue("popups-sessionChestLoyaltyPopup-trophyItemInfo-vipActivators",
                        Params.Count.ToString(CultureInfo.InvariantCulture));
                    break;
                case Types.Worker:
                    Info.SetLocalizedValue("forms-buildingShop-workers_workerName");
                    break;
                case Types.ConstructionBlocks:
                    // Construction blocks show their amount from DoubleValue instead of the item
                    // count.
                    Value.Set(GetFormatedValue(Params.DoubleValue));
                    Info.SetLocalizedValue("controls-trophyItem-constructionBlocks");
                    break;
                case Types.TemporalWorker:
                    // The temporal worker's info is the name of a fixed black market item type and
                    // stays unchanged if static data has no such type.
                    var type = StaticData.Current.BlackMarketData.GetType((int)BlackMarketItemId.AdditionalConstructionWorker);
                    if (type != null)
                        Info.Set(type.Name);
                    break;
            }

            Weight = Params.Weight;
        }

        public virtual void SetDiscardSkillItem()
        {
            // Count is the number of discard items and DoubleValue the amount shown as the main
            // value.
            ItemsQuantity.Set(GetFormatedValue(Params.Count));
            Value.Set(GetFormatedValue(Params.DoubleValue));
            var text = Localizer.Instance.Localize("forms-blackMarketItems_spreaderSkillsHeader");
            Info.Set(text);
            Description.Set(text);
            TitleVisibility.Set(true);
        }

        protected virtual void SetRatingItem()
        {
            RatingType.Set((int) Params.Rating);
            Value.Set(GetFormatedValue(Params.DoubleValue));
        }

        protected virtual void SetBoostItem()
        {
            ItemsQuantity.Set(GetFormatedValue(Params.Count));
            // The boost's display text arrives ready-made in StringValue and is used both as the
            // value and as the argument of the info texts.
            Value.Set(Params.StringValue);
            ShowQuantityForTournament.Set(Params.Count > 1);
            switch (Params.Trophy)
            {
                case Types.TimeBoost:
                    TimeBoostType.Set(Params.TimeBoostIndex);
                    Title.Set(Params.Count);
                    Info.SetLocalizedValue("controls-trophyItem-timeBoosterInfo", Params.StringValue);
                    Description.SetLocalizedValue("controls-trophyItem-timeBoosterInfo", Params.StringValue);
                    break;
                case Types.ResourceBoost:
                    ResourceBoostType.Set(Params.ResourceBoostIndex);
                    Title.Set(TrophyHelper.SetName(Params.Trophy, Params.BoostId, Params.Count));
                    Info.SetLocalizedValue("controls-trophyItem-resourceBoosterInfo", Params.StringValue);
                    Description.SetLocalizedValue("controls-trophyItem-resourceBoosterInfo", Params.StringValue);
                    // Resource boosts take their duration from Params.Duration in seconds.
                    Duration.Set(FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(Params.Duration),
                        DateFormatModes.Short, false, false, false, false));
                    break;
                case Types.TroopsBoost:
                    Info.SetLocalizedValue("controls-trophyItem-troopBoosterInfo", Params.StringValue);
                    Title.Set(Params.Count);
                    // Troop boosts reuse TimeBoostIndex as their boost type index.
                    TroopBoostType.Set(Params.TimeBoostIndex);
                    break;
                case Types.ConsumptionReduce:
                    Info.Set(string.Format("{0} {1}", Localizer.Instance.Localize("forms-blackMarket-items-comsumptionBoost"),
                        BlackMarketItemHelper.GetBoostTitle(Params.DoubleValue)));
                    // Description copies the info text built just above from the consumption label
                    // and the boost title.
                    Description.Set(Info);
                    Title.Set(Params.Count);
                    ResourceBoostType.Set(Params.ResourceBoostIndex);
                    // For consumption reduction the duration is taken from DoubleValue, the same
                    // number passed to GetBoostTitle above.
                    Duration.Set(FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(Params.DoubleValue),
                        DateFormatModes.Short, false, false, false, false));
                    break;
            }

            // Only boost kinds reach this method, so in practice the title is hidden only for
            // resource boosts.
            TitleVisibility.Set(Params.Trophy != Types.Resources && Params.Trophy != Types.ResourceBoost);
            // Consumption reduction is the only boost kind that gets no top index.
            TopIndexVisibility.Set(Params.Trophy == Types.TimeBoost || Params.Trophy == Types.ResourceBoost ||
                                   Params.Trophy == Types.TroopsBoost);
            Weight = Params.Weight;
        }

        private void SetSectorUpgradeItem()
        {
            Value.Set(GetFormatedValue(Params.Count));
            // Select-character and set-avatar items share icon 0 and rename uses 1; any other
            // sector update type leaves IconIndex and Info as they were.
            switch (Params.UpdateSectorType)
            {
                case UpdateSectorType.SelectCharacter:
                    IconIndex.Set(0);
                    Info.SetLocalizedValue("controls-trophyItem-selectCharacterItem");
                    break;
                case UpdateSectorType.Rename:
                    IconIndex.Set(1);
                    Info.SetLocalizedValue("controls-trophyItem-renameSectorItem");
                    break;
                case UpdateSectorType.SetAvatar:
                    IconIndex.Set(0);
                    Info.SetLocalizedValue("controls-trophyItem-changeAvatarItem");
                    break;
            }
        }

        private void SetResetDailyItem()
        {
            // The daily quest kind is used directly as the icon index.
            IconIndex.Set(Params.DailyQuestKind);
            Value.Set(Params.Count);
            Info.Set(Params.StringValue);
        }

        private void SetCancelUnitItem()
        {
            Value.Set(Params.Count);
            TitleVisibility.Set(true);
            Info.Set(Params.StringValue);
        }

        protected virtual void SetAutoMoveTroopsBunkerItem()
        {
            // The same formatted duration serves as both the main value and the Duration text.
            var duration = FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(Params.Duration),
                DateFormatModes.Short, false, false, false, false);
            Value.Set(duration);
            TitleVisibility.Set(true);
            // The black market item id is a fixed base plus TypeId, so TypeId 2 gives id 10057;
            // that id supplies both the info name and the icon.
            var packType = (BlackMarketItemId) (10055 + Params.TypeId);
            var item = StaticData.Current.BlackMarketData.GetType((int) packType);
            if (item != null)
                Info.Set(item.Name);
            IconIndex.Set(TrophyHelper.GetAutoMoveTroopsBunkerIconId(packType));
            Duration.Set(duration);
            ItemsQuantity.Set(Params.Count);
            ShowQuantityForTournament.Set(Params.Count > 1);
        }

        protected virtual void SetAdditionalRaidLocationsItem()
        {
            TitleVisibility.Set(true);
            ItemsQuantity.Set(Params.Count);
            Value.Set(Params.Count);
            // Info is the name of a fixed black market raid-location item and stays unchanged if
            // static data lacks it.
            var type = StaticData.Current.BlackMarketData.GetType((int)BlackMarketItemId.AdditionalRaidLocation5A5D);
            if (type != null)
            {
                Info.Set(type.Name);
            }
        }

        protected virtual void SetGemItem()
        {
            Value.Set(GetFormatedValue(Params.Count));
            // The title shows only for a positive count and the tournament badge only for more
            // than one item.
            TitleVisibility.Set(Params.Count > 0);
            ShowQuantityForTournament.Set(Params.Count > 1);
            switch (Params.Trophy)
            {
                case Types.GemChest:
                    // These three values are what OnClick reads later to decide whether and how
                    // many chests to open.
                    GemChestCantBeOpen = Params.GemChestCantBeOpen;
                    ChestId = Params.TypeId;
                    ChestCount = (int) Params.Count;
                    IconIndex.Set(GemsHelper.GetChestIconIndex(ChestId));
                    Title.Set(ChestCount);
                    GemChestBonus.Set(GemsHelper.IsGemChestBonus(ChestId));
                    Info.SetLocalizedValue("popups-gems-openedChestPopup-title");
                    break;
                case Types.Gem:
                    GemControl.Set(
                        new GemContext.Params
                        {
                            Id = Params.GemId,
                            TypeId = Params.TypeId,
                            Level = Params.GemLevel,
                            Enabled = Params.GemActivationAllowed
                        });
                    // Reads the level back from GemControl, so it must follow GemControl.Set.
                    GemsLevel.SetLocalizedValue("froms-gems-gemItem-level", GemControl.Level.Value);
                    // State id 0 means activation is allowed and 1 that it is not.
                    GemActivationStateId.Set(Params.GemActivationAllowed ? 0 : 1);
                    OnGemSelectedAction = Params.OnGemSelected;
                    break;
                case Types.GemSlotKey:
                    Info.SetLocalizedValue("controls-trophyItem-gemSlotKey");
                    break;
                case Types.GemRemoval:
                    IconIndex.Set(GemsHelper.GetRemovalIconIndex(Params.TypeId));
                    // For gem removal items ItemsQuantity holds the localized level text rather
                    // than a quantity.
                    ItemsQuantity.SetLocalizedValue("froms-gems-gemItem-level", Params.GemLevel);
                    Title.Set(Params.Count);
                    Info.Set(GemsHelper.GetRemovalTitle(Params.TypeId));
                    break;
            }
        }

        /// <summary>
        /// Returns the record from the last non-null Set, or null if Set has not yet received one.
        /// </summary>
        public Parameters GetCurrentParams()
        {
            return Params;
        }

        /// <summary>
        /// Formats a number of seconds in the full date-time mode; ignoreWeeks is passed through to
        /// the formatter.
        /// </summary>
        protected string GetTimeString(double value, bool ignoreWeeks)
        {
            return FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(value), DateFormatModes.Full, false, true,
                ignoreWeeks, false);
        }

        protected static void OpenChest(int chestId, int chestCount = 1)
        {
            // More than one chest sends the open-all flag; the popup then gets no gem list, while
            // a single opened chest shows the gems returned in the command response.
            bool openAll = chestCount > 1;
            var command = new ActivateBlackMarketItemCmd(chestId, openAll);
            // The popup opens only when the command reports success and the callback receives the
            // command object typed as ActivateBlackMarketItemCmd.
            command.IfOk(cmd =>
            {
                var gemsCmd = cmd as ActivateBlackMarketItemCmd;
                if (gemsCmd == null)
                    return;
                AppViewModel.Popups.Open(PopupType.OpenGemChestPopup, new OpenGemChestPopupContext.State
                {
                    Gems = openAll ? null : gemsCmd.Response.Value.ChestActivationResult.Gems,
                    ButtonGoToBlackMarket = false,
                    ChestsCount = chestCount
                });
            }).Execute();
        }

        protected virtual void SetInventoryItem()
        {
            Value.Set(GetFormatedValue(Params.Count));
            var tier = default(TechnologyTypeId);
            var rarity = 0;
            // Without a quest inventory item, tier comes from TypeId, rarity from DoubleValue and
            // info from StringValue.
            if (Params.QuestInventoryItem == null)
            {
                tier = (TechnologyTypeId) Params.TypeId;
                rarity = (int) Params.DoubleValue;
                Info.Set(Params.StringValue);
            }
            else if (Params.QuestInventoryItem.IsSealed &&
                     Params.Trophy == Types.InventoryChest)
            {
                // Sealed quest chests take tier and rarity from the quest item and look up the
                // matching static inventory item to expose its id.
                tier = (TechnologyTypeId) Params.QuestInventoryItem.Tier;
                rarity = (int) Params.QuestInventoryItem.Rareness;
                var item = StaticData.Current.InventoryData.GetInventoryItem(Params.QuestInventoryItem.Group,
                    Params.QuestInventoryItem.Rareness, (int) Params.QuestInventoryItem.Tier);
                Info.Set(BlackMarketItemHelper.GetInventoryItemText(tier));
                if (item != null)
                    InventoryItem.Set(item.Id);
            }

            // If a quest item is present but the trophy is not a sealed chest, the defaults apply:
            // the default tier, rarity 0 and unchanged Info.
            ChestTier.Set(BlackMarketItemHelper.GetInventoryItemTypeId(tier, true));
            ChestRarity.Set(rarity);
            Weight = Params.Weight;
        }

        protected virtual void SetInventoryKey()
        {
            Value.Set(GetFormatedValue(Params.Count));
            // The key's required technology acts as its tier for both the text and the race icon;
            // the false flag selects the key variant of the type id, where chests pass true.
            var tier = (TechnologyTypeId) Params.InventoryKey.RequiredTechnology;
            Info.Set(BlackMarketItemHelper.GetInventoryItemText(tier));
            KeyRarity.Set((int) Params.InventoryKey.Rareness);
            KeyRace.Set(BlackMarketItemHelper.GetInventoryItemTypeId(tier, false));
        }

        public void OnClick()
        {
            // Dispatches on the trophy kind stored by Set; kinds other than gems, gem chests and
            // troops do nothing on click.
            var type = (Types) TrophyType.Value;
            switch (type)
            {
                case Types.Gem:
                    OnGemSelectedAction(GemControl.Id, GemControl.TypeId, GemControl.Level);
                    break;
                case Types.GemChest:
                    // Chests marked as unopenable ignore clicks.
                    if (GemChestCantBeOpen)
                        break;

                    // A single chest asks for a yes/no confirmation; with more than one, the
                    // dialog offers two buttons where Yes opens all ChestCount chests and Ok opens
                    // one.
                    if (ChestCount == 1)
                    {
                        AppViewModel.Dialogs.OpenMessageBox(
                            Localizer.Instance.Localize("popup-openChestPopup-conformationMessage"),
                            DialogResult.Yes | DialogResult.No, true, result =>
                            {
                                // The callback reads ChestId and ChestCount when the player
                                // answers, so it uses the values set by the most recent Set.
                                if (result == DialogResult.Yes)
                                    OpenChest(ChestId, ChestCount);
                            });
                    }
                    else
                    {
                        AppViewModel.Dialogs.OpenMessageBox(
                            Localizer.Instance.Localize("popup-openChestPopup-conformationMessage-openMoreThenOneChest-Text"),
                            DialogResult.Ok | DialogResult.Yes, true, result =>
                            {
                                switch (result)
                                {
                                    case DialogResult.Yes:
                                        OpenChest(ChestId, ChestCount);
                                        break;
                                    case DialogResult.Ok:
                                        OpenChest(ChestId);
                                        break;
                                }
                            }, Localizer.Instance.Localize("popup-openChestPopup-conformationMessage-openMoreThenOneChest-buttonOpenAll"),
                            Localizer.Instance.Localize("forms-gems-craftingGemsControl-popupButtonOpenChestName"));
                    }

                    break;
                case Types.Troops:
                    // Troop clicks do nothing while an alert popup is open; otherwise all popups
                    // are closed before the unit info form opens for the stored troop type.
                    if (AppViewModel.Alerts.OpenedPopupType != null)
                        break;

                    AppViewModel.Popups.CloseAllPopups();
                    var unitObject = StaticData.GetObjectType(TroopsType.Value);
                    AppViewModel.Forms.Open(FormType.UnitInfoForm,
                        new UnitInfoContext.State(unitObject, UnitInfoContext.UnitSource.NonBuyingSource, null,
                            TroopsOwnerType.Own));
                    break;
            }
        }

        /// <summary>
        /// Shortens values above 1000 to thousands with at most one decimal and the localized
        /// thousand suffix: 2500 gives 2.5 plus the suffix, 1040 gives 1, and 1000 itself stays as
        /// 1000. The shortened form uses the current culture's decimal separator, while unshortened
        /// values use the invariant culture.
        /// </summary>
        private static string FormatNumber(double count)
        {
            return count > 1000
                ? string.Format("{0:#.#}{1}", count / 1000.0, Localizer.Instance.Localize("command-shortening-thousand"))
                : count.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Only records with NumberFormatRequired set get the thousand shortening; otherwise the
        /// full invariant number is shown.
        /// </summary>
        protected string GetFormatedValue(double value)
        {
            return Params.NumberFormatRequired ? FormatNumber(value) : value.ToString(CultureInfo.InvariantCulture);
        }

        protected virtual void SetBackgroundTypeId()
        {
            // The base context always uses background type 1; derived contexts can override this.
            BackgroundTypeId.Set(1);
        }
    }
}
