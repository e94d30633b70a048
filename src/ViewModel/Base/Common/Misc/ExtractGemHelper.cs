/*
 * Builds the view data for the popup that removes a gem: which popup variant to show, its list
 * entries, and the icon, name, text and button of each entry. GetExtractGemPopupType classifies
 * the gem by its level and by the user's black-market stock. GetExtractorsList then uses that type
 * to decide whether black-market extractor entries are listed before the final destroyer or
 * free-extractor entry. Each entry carries the caller's click action. GetExtractGemActionType and
 * GetExtractGemButtonText turn an entry's extractor type and owned count into its button.
 * Extractor candidates come from the static black-market data of the gem-removal item type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Units;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Popups.RemoveGemsPopup;

namespace Assets.ViewModel.Base.Common.Misc
{
    public static class ExtractGemHelper
    {
        /// <summary>
        /// Gems up to level 4 are always free to extract, whatever the user owns. Example: a level
        /// 6 gem gives ExtractorsExist if the user holds an item whose GemLevelTo is 8, and
        /// NoExtractors if the user holds none.
        /// </summary>
        public static ExtractGemPopupType GetExtractGemPopupType(UserReadContext user,
            SceneObject gem)
        {
            if (gem.Level <= 4) return ExtractGemPopupType.FreeExtract;
            return CheckExtractorExistance(user, gem.Level)
                ? ExtractGemPopupType.ExtractorsExist
                : ExtractGemPopupType.NoExtractors;
        }

        private static ExtractorIconType GetBlackMarketExtractorIconType(BlackMarketItem item)
        {
            // Item ids are cast to BlackMarketItemId. Only GemExtractorLvl1To8 gets its own icon,
            // and any other id falls to Lvl1To12.
            var id = (BlackMarketItemId)item.Id;
            switch (id)
            {
                case BlackMarketItemId.GemExtractorLvl1To8:
                    return ExtractorIconType.Lvl1To8;
                default:
                    return ExtractorIconType.Lvl1To12;
            }
        }

        public static ExtractorIconType GetExtractItemType(BlackMarketItem item, ExtractorType extractorType)
        {
            switch (extractorType)
            {
                case ExtractorType.Destroyer:
                    return ExtractorIconType.Destroyer;
                case ExtractorType.FreeExtractor:
                    return ExtractorIconType.FreeExtractor;
                case ExtractorType.Extractor:
                    // An extractor entry with no item shows the free-extractor icon.
                    return item != null ? GetBlackMarketExtractorIconType(item) : ExtractorIconType.FreeExtractor;
                default:
                    return ExtractorIconType.FreeExtractor;
            }
        }

        public static string GetExtractorName(ExtractorType extractorType, BlackMarketItem item)
        {
            switch (extractorType)
            {
                case ExtractorType.Extractor:
                    return item != null ? item.Name : string.Empty;
                case ExtractorType.FreeExtractor:
                    // The range "1-4" fills the first placeholder of the localized name.
                    return string.Format(Localizer.Instance.Localize("forms-gems-extractingItem-name"), "1-4");
                default: 
                    return string.Empty;
            }
        }

        public static string GetExtractGemDescriptionText(BlackMarketItem item,
            ExtractorType actionType)
        {
            switch (actionType)
            {
                // Only destroying has a description; every other type yields an empty string.
                case ExtractorType.Destroyer:
                    return Localizer.Instance.Localize("popups-removeGem-irretrievableDeletion");
                default:
                    return string.Empty;
            }
        }

        public static string GetExtractGemPopupDesctiption(SceneObject gem)
        {
            if (gem == null || gem.Type == null || gem.Type.GemInfo == null) return string.Empty;

            // LevelInfos is indexed from zero while levels start at one, so a level 3 gem reads
            // LevelInfos[2].
            GemBonus gem_bonus = gem.Type.GemInfo.LevelInfos[gem.Level - 1].Bonus;
            // A positive attack bonus selects the attack wording, and anything else selects the
            // defence wording. The gem's type name and level go into that string, which then fills
            // the first placeholder of the article explanation.
            string gem_type = Localizer.Instance.Localize(gem_bonus.AttackBonus > 0
                                                              ? "popups-extractGemPopup-gemTypeColor-attack"
                                                              : "popups-extractGemPopup-gemTypeColor-defence",
                gem.Type.Name, gem.Level);
            string s = Localizer.Instance.Localize("popups-gems-extractingGemPopup-articleExplanation");

            return string.Format(s, gem_type);
        }

        public static IEnumerable<ExtractGemListItemContext> GetExtractorsList(UserReadContext user, SceneObject gem,
            ExtractGemPopupType type, Action<ExtractorActionType, int?> action)
        {
            // Returns null rather than an empty list when the gem or its GemInfo is missing, so
            // callers must check for null.
            if (gem == null || gem.GemInfo == null) return null;

            var tmpResult = new List<ExtractGemListItemContext>();

            // A FreeExtract popup lists only the single free entry; the other types list matching
            // extractors first.
            if (type != ExtractGemPopupType.FreeExtract)
                tmpResult.AddRange(GetGemExtractorsList(user, gem, action));

            // The destroyer or free-extractor entry is always appended last.
            ExtractGemListItemContext destroyerContext = GetGemDestroyerContext(user, gem, type, action);

            tmpResult.Add(destroyerContext);

            return tmpResult;
        }

        private static IEnumerable<ExtractGemListItemContext> GetGemExtractorsList(UserReadContext user, SceneObject gem,
            Action<ExtractorActionType, int?> action)
        {
            if (gem == null) return null;

            // Keeps gem-removal items whose inclusive GemLevelFrom to GemLevelTo range contains
            // the gem level, whether or not the user owns any, and orders them by item id. The
            // query is deferred and runs when the caller's AddRange enumerates it.
            return StaticData
                .Current
                .BlackMarketData
                .BlackMarketItemsByTypeId[(int)BlackMarketItemTypeId.GemRemovalItems]
                .Where(item => gem.Level >= item.GemRemovalData.GemLevelFrom
                    && gem.Level <= item.GemRemovalData.GemLevelTo)
                .OrderBy(item => item.Id)
                .Select(item => ContextUtils.Make<ExtractGemListItemContext, ExtractGemListItemContext.Params>(
                    user,
                    new ExtractGemListItemContext.Params
                    {
                        Item = item,
                        GemId = gem.Id,
                        ExtractorType = ExtractorType.Extractor
                    }
                    ).AddOnClickHandler(action));
        }

        private static ExtractGemListItemContext GetGemDestroyerContext(
            UserReadContext user, SceneObject gem,
            ExtractGemPopupType type, Action<ExtractorActionType, int?> action)
        {
            if (gem == null) return null;

            // A FreeExtract popup gets a free extractor here and every other type gets a
            // destroyer. Item stays null, which later gives a zero count and the fallback icon and
            // name.
            var destroyerType = type == ExtractGemPopupType.FreeExtract
                ? ExtractorType.FreeExtractor
                : ExtractorType.Destroyer;
            var ctx = new ExtractGemListItemContext();

            ctx.Set(user, new ExtractGemListItemContext.Params
            {
                Item = null,
                GemId = gem.Id,
                ExtractorType = destroyerType
            });
            ctx.AddOnClickHandler(action);
            return ctx;
        }

        public static string GetExtractGemItemsExistanceInfoText(ExtractGemPopupType extractGemPopupType)
        {
            switch (extractGemPopupType)
            {
                case ExtractGemPopupType.ExtractorsExist:
                    return Localizer.Instance.Localize("popups-gems-extractingGemPopup-presentExtractorItemsLabel");
                case ExtractGemPopupType.NoExtractors:
                    return
                        Localizer.Instance.Localize("popups-gems-activationGemPopup-noSuitableExtactor-info1");
                case ExtractGemPopupType.FreeExtract:
                    // The placeholder is filled from the feature setting LowGemsExtractLevel.
                    return string.Format(
                        Localizer.Instance.Localize("popups-gems-extractingGemPopup-lowLevelGemInfo"),
                        Assets.Model.Base.AppModel.Settings.Features.Unit.LowGemsExtractLevel);
                default:
                    return string.Empty;
            }
        }

        private static bool CheckExtractorExistance(UserReadContext user, int gemLevel)
        {
            // Missing BlackMarketData means no extractors exist. An item counts when the gem level
            // does not exceed its GemLevelTo and the user holds it; GemLevelFrom is not checked
            // here.
            return StaticData.Current.BlackMarketData != null
                   && StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[(int)BlackMarketItemTypeId.GemRemovalItems]
                          .Any(item => gemLevel <= item.GemRemovalData.GemLevelTo && user.BlackMarket.HasItems(item.Id));
        }

        public static int GetExtractGemItemsCount(UserReadContext user, BlackMarketItem item)
        {
            // A null item, as on destroyer and free-extractor entries, counts as zero owned.
            return item != null ? user.BlackMarket.GetItemsCount(item) : 0;
        }

        public static string GetExtractGemButtonText(ExtractorActionType actionType)
        {
            switch (actionType)
            {
                case ExtractorActionType.Destroy:
                    return Localizer.Instance.Localize("forms-gems-extractingItem-buttonRemoveLabel");
                case ExtractorActionType.Extract:
                case ExtractorActionType.FreeExtract:
                    return Localizer.Instance.Localize("forms-gems-extractingItem-buttonExtractLabel");
                default:
                    // Any other action, GoToMarket included, gets the hire-and-use label.
                    return Localizer.Instance.Localize("forms-blackMarket-items-hireAndUse");
            }
        }

        public static ExtractorActionType GetExtractGemActionType(ExtractorType removeGemType, int count)
        {
            switch (removeGemType)
            {
                case ExtractorType.FreeExtractor:
                    return ExtractorActionType.FreeExtract;
                case ExtractorType.Destroyer:
                    return ExtractorActionType.Destroy;
                default:
                    // Extractor entries, and any unlisted type, depend on stock. A count of 2
                    // gives Extract. A count of 0 gives GoToMarket, which GetExtractGemButtonText
                    // labels as hire-and-use.
                    return count > 0 ? ExtractorActionType.Extract : ExtractorActionType.GoToMarket;
            }
        }
    }
}
