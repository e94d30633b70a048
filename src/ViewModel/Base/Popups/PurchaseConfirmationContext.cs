/*
 * Runs a timed popup for three cases built by State's factory methods: confirming a payment,
 * buying a black-market resource pack, and reporting missing resources. Set first classifies what
 * is missing into a kind and a black-market category, then fills the text and button text. It then
 * shows either the pack price with a storage-loss description or the price with item counts.
 * OnOkClick closes the popup and runs the callbacks. For missing resources with no success
 * callback, it instead sends the user to my items, the black market or the bank, based on the
 * stored kind. GetKindId must run before SetText and the click handlers, because they read _kindId
 * and _category.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.MyItems;

namespace Assets.ViewModel.Base.Popups
{
    public class PurchaseConfirmationContext : CloseByTimerPopupContext<PurchaseConfirmationContext.State>
    {
        enum KindIds
        {
            Unknown,
            Resources,
            ConstructionBlocks,
            GoldMoney,
            UpgradeItems
        }

        public readonly Controls.ResourcesContext Resources = new Controls.ResourcesContext();
        public readonly StringProperty Description = new StringProperty();

        public readonly StringProperty Text = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();
        /// <summary>
        /// Recomputed on each Set and read later by HasItems and HandleMissingResourcesClick.
        /// </summary>
        private KindIds _kindId;
        /// <summary>
        /// -1 means no category; the code tests this with _category &gt;= 0.
        /// </summary>
        private Categories _category = (Categories)(-1);

        /// <summary>
        /// The constructor is private, so instances come only from the factory methods below,
        /// optionally followed by ApplyText.
        /// </summary>
        public class State : IDeadlineState
        {
            public enum PopupStates { PurchaseConfirmation, BuyResPack, MissingResources }

            public Resources Price;
            public int ConstructionBlocks;
            public int BuildingUpgrade;
            public int TechUpgrade1;
            public int TechUpgrade2;
            public Action SuccessCallback;

            public BlackMarketItem BuyingItem;
            public Action<bool> Callback;

            public PopupStates PopupState;
            public string Text;
            public string ButtonText;

            private State() { }
            public DateTime? Deadline { get; set; }

            /// <summary>
            /// Returns the same instance for chaining. A null buttonText lets SetText fill in the
            /// default button label while keeping the given text.
            /// </summary>
            public State ApplyText(string text, string buttonText = null)
            {
                Text = text;
                ButtonText = buttonText;
                return this;
            }

            /// <summary>
            /// The item counts stay 0, so SetPurchaseConfirmationState still runs each count setter
            /// with 0.
            /// </summary>
            public static State MakePurchaseConfirmation(Resources price, Action callback, DateTime? deadLine = null)
            {
                return new State
                    {
                        Deadline = deadLine,
                        PopupState = PopupStates.PurchaseConfirmation,
                        Price = price,
                        SuccessCallback = callback
                    };
            }

            public static State MakeResourcePackBuying(BlackMarketItem item, Action<bool> callback, DateTime? deadLine = null)
            {
                return new State
                {
                    Deadline = deadLine,
                    PopupState = PopupStates.BuyResPack,
                    BuyingItem = item,
                    Callback = callback,
                };
            }

            public static State MakeMissingResources(Resources missingResources,
                BlackMarketPackType missingBlackMarketType = BlackMarketPackType.UpgradeBuilding,
                int missingBlackMarketItemCount = 0,
                int missingConstructionBlocks = 0,
                Action callback = null,
                DateTime? deadLine = null)
            {
                // A null missingResources becomes an empty Resources, and the amounts are rounded
                // up by Ceiling.
                var result = new State
                    {
                        Deadline = deadLine,
                        PopupState = PopupStates.MissingResources,
                        Price = (missingResources ?? new Resources()).Ceiling(),
                        ConstructionBlocks = missingConstructionBlocks,
                        SuccessCallback = callback,
                    };
                // The count goes into exactly one field chosen by pack type. For example,
                // UpgradeTechnology2 with count 2 sets TechUpgrade2 to 2. Any other pack type, or
                // a count of 0, leaves all three fields at 0.
                if (missingBlackMarketItemCount > 0)
                {
                    switch (missingBlackMarketType)
                    {
                        case BlackMarketPackType.UpgradeBuilding:
                            result.BuildingUpgrade = missingBlackMarketItemCount;
                            break;
                        case BlackMarketPackType.UpgradeTechnology1:
                            result.TechUpgrade1 = missingBlackMarketItemCount;
                            break;
                        case BlackMarketPackType.UpgradeTechnology2:
                            result.TechUpgrade2 = missingBlackMarketItemCount;
                            break;
                    }
                }
                return result;
            }
        }

        public PurchaseConfirmationContext()
        {
        }

        protected override void Set()
        {
            // This must come first, because SetText switches on _kindId and HasItems reads both
            // fields.
            _kindId = GetKindId();
            SetText();

            // BuyingItem is non-null only for states made by MakeResourcePackBuying.
            if (CurrentState.BuyingItem != null)
                SetResourcePackBuyingState();
            else
                SetPurchaseConfirmationState();
        }

        private void SetText()
        {
            // Defaults apply only when the text or the button text is null. SetTextIfNeed then
            // fills just the missing or empty field, so a caller-supplied value is kept.
            if (CurrentState.Text == null || CurrentState.ButtonText == null)
            {
                switch (CurrentState.PopupState)
                {
                    default:
                        SetTextIfNeed("popups-purchaseConformationPopup-button-confirm", "popup-purchaseConformation-generalDescription");
                        break;

                    case State.PopupStates.MissingResources:
                        switch (_kindId)
                        {
                            case KindIds.Resources:
                            case KindIds.ConstructionBlocks:
                            case KindIds.UpgradeItems:
                                // UpgradeItems never has items here, since HasItems returns false
                                // for it, so it always gets the black-market wording. This matches
                                // where HandleMissingResourcesClick sends each kind.
                                if (HasItems)
                                    SetTextIfNeed("popups-purchaseConfirmationContext-goToMyitems", "popups-purchaseConfirmationContext-notEnoughResourcesGoToMyitems");
                                else
                                    SetTextIfNeed("popups-MissingGoldMoneyPopup-buttonToBlackMarket", "popups-MissingGoldMoneyPopup-notEnoughResources");
                                break;
                            case KindIds.GoldMoney:
                                SetTextIfNeed("forms-common-buttonToBank", "popups-MissingGoldMoneyPopup-notEnoughGoldMoney");
                                break;
                            default:
                                SetTextIfNeed("global-app_ok", "model-logic-errorManager-notEnoughResources");
                                break;
                        }
                        break;
                }
            }

            Text.Set(CurrentState.Text);
            ButtonText.Set(CurrentState.ButtonText);
        }

        /// <summary>
        /// For construction blocks, looks up black-market type 1600 in static data and asks whether
        /// the user holds items of it; a missing type gives false. For resources, it needs a
        /// category and a bought pack of the matching resource type. Every other kind gives false.
        /// Each read opens and disposes its own user context.
        /// </summary>
        private bool HasItems
        {
            get
            {
                switch (_kindId)
                {
                    case KindIds.ConstructionBlocks:
                        {
                            var valutData = Model.Base.Gameplay.Static.StaticData.Current.BlackMarketData.GetType(1600);
                            using (var user = AppModel.ReadUser())
                                return (valutData != null) && user.BlackMarket.HasItems(valutData);
                        }
                    case KindIds.Resources:
                        using (var user = AppModel.ReadUser())
                            return _category >= 0 && HasResources(user, _category);
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Only null or empty fields are filled, so text a caller supplied is never replaced.
        /// </summary>
        private void SetTextIfNeed(string buttonKey, string descriptionKey)
        {
            if (string.IsNullOrEmpty(CurrentState.Text))
                CurrentState.Text = Localizer.Instance.Localize(descriptionKey);
            if (string.IsNullOrEmpty(CurrentState.ButtonText))
                CurrentState.ButtonText = Localizer.Instance.Localize(buttonKey);
        }

        /// <summary>
        /// Counts are never negative from the factories, so each setter runs; unset counts are
        /// passed as 0.
        /// </summary>
        private void SetPurchaseConfirmationState()
        {
            Resources.Set(CurrentState.Price);
            if (CurrentState.ConstructionBlocks >= 0)
                Resources.SetConstructionBlocks(CurrentState.ConstructionBlocks, true);
            if (CurrentState.BuildingUpgrade >= 0)
                Resources.SetBlackMarketPack(BlackMarketPackType.UpgradeBuilding, CurrentState.BuildingUpgrade, true);
            if (CurrentState.TechUpgrade1 >= 0)
                Resources.SetBlackMarketPack(BlackMarketPackType.UpgradeTechnology1, CurrentState.TechUpgrade1, true);
            if (CurrentState.TechUpgrade2 >= 0)
                Resources.SetBlackMarketPack(BlackMarketPackType.UpgradeTechnology2, CurrentState.TechUpgrade2, true);
        }

        /// <summary>
        /// Shows the pack's price and describes any resources the storage cannot hold. The second
        /// argument tells CheckStoreCapacity whether the pack carries construction points. An empty
        /// lost-resource amount selects the plain purchase text; otherwise the loss-info text is
        /// used.
        /// </summary>
        protected virtual void SetResourcePackBuyingState()
        {
            var item = CurrentState.BuyingItem;

            Resources.Set(item.GetPrice());

            var lostInfo = BlackMarketItemHelper.CheckStoreCapacity(CurrentState.BuyingItem,
                item.ConstructionPointsData != null && item.ConstructionPointsData.ConstructionPoints > 0);

            var text = Localizer.Instance.Localize(lostInfo.Res.IsEmpty()
                ? "popups-resourcePackBuyingPopup-resourcePackBuyingInfo"
                : "forms-blackMarket-resource-lossInfoAfterResourcePackWasBought");

            // The result is used as a format string whose first two placeholders receive the loss
            // text and the building name.
            var commonText = Localizer.Instance.Localize("controls-textColorCode-mainMessageTextColor", text);
            var keyToResColorText = string.Empty;
            // The first positive lost resource, checked in the order money, uranium, titanite,
            // picks the colour key. If none is positive the key stays empty, and the two Format
            // calls below return empty strings.
            if (lostInfo.Res.Money > 0d)
                keyToResColorText = "controls-textColorCode-moneyColor_2";
            else if (lostInfo.Res.Uranium > 0d)
                keyToResColorText = "controls-textColorCode-uraniumColor_2";
            else if (lostInfo.Res.Titanite > 0d)
                keyToResColorText = "controls-textColorCode-titaniteColor_2";


            if(!string.IsNullOrEmpty(keyToResColorText))
                keyToResColorText = Localizer.Instance.Localize(keyToResColorText);

            var lostText = string.Format(keyToResColorText, lostInfo.Message);
            var buildingText = string.Format(keyToResColorText, lostInfo.BuildingName);

            Description.Set(string.Format(commonText, lostText, buildingText));
        }

        /// <summary>
        /// Only missing-resources popups get a kind; every other state returns Unknown. Price
        /// resources are checked first, then construction blocks, then gold, then upgrade counts.
        /// For example, Money 0, Uranium 50 and ConstructionBlocks 3 gives UraniumKits and the
        /// Resources kind, and the blocks are ignored.
        /// </summary>
        private KindIds GetKindId()
        {
            _category = (Categories)(-1);
            if (CurrentState.PopupState != State.PopupStates.MissingResources)
                return KindIds.Unknown;

            if (CurrentState.Price.Money > 0d)
                _category = Categories.MoneyKits;
            else if (CurrentState.Price.Uranium > 0d)
                _category = Categories.UraniumKits;
            else if (CurrentState.Price.Titanite > 0d)
                _category = Categories.TitaniteKits;
            else if (CurrentState.Price.ConstructionItems > 0d)
                _category = Categories.ConstructionItems;

            // _category is reset to -1 at the start of each call.
            if (_category >= 0)
                return KindIds.Resources;
            // Blocks map to the SpecialItems category, which the click handler passes on to the
            // form it opens.
            if (CurrentState.ConstructionBlocks > 0)
            {
                _category = Categories.SpecialItems;
                return KindIds.ConstructionBlocks;
            }
            if (CurrentState.Price.GoldMoney > 0d)
                return KindIds.GoldMoney;
            if (CurrentState.BuildingUpgrade > 0)
                return KindIds.UpgradeItems;
            if (CurrentState.TechUpgrade1 > 0)
                return KindIds.UpgradeItems;
            if (CurrentState.TechUpgrade2 > 0)
                return KindIds.UpgradeItems;
            return KindIds.Unknown;
        }

        /// <summary>
        /// Maps the category to a resource type; any other category returns false. It then scans
        /// the user's bought items, looks up each type in static data, skips types without resource
        /// data, and returns true at the first pack whose resource type matches.
        /// </summary>
        private static bool HasResources(UserReadContext user, Categories category)
        {
            ResourceTypeId resType;
            switch (category)
            {
                case Categories.MoneyKits:
                    resType = ResourceTypeId.Money;
                    break;
                case Categories.UraniumKits:
                    resType = ResourceTypeId.Uranium;
                    break;
                case Categories.TitaniteKits:
                    resType = ResourceTypeId.Titanite;
                    break;
                case Categories.ConstructionItems:
                    resType = ResourceTypeId.ConstructionItems;
                    break;
                default:
                    return false;
            }
            var boughtItems = user.BlackMarket.BoughtItems;
            foreach (var boughtItem in boughtItems)
            {
                var item = Model.Base.Gameplay.Static.StaticData.Current.BlackMarketData.GetType((int)boughtItem.TypeId);
                if (item == null || item.ResourcesData == null) continue;
                if (resType == item.ResourcesData.Resources.ToResourcesType())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Routes on the kind stored by the last Set; the Unknown kind opens nothing.
        /// </summary>
        private void HandleMissingResourcesClick()
        {
            switch (_kindId)
            {
                case KindIds.Resources:
                case KindIds.ConstructionBlocks:
                    if (HasItems)
                        AppViewModel.Forms.Open(FormType.MyItemsForm, new MyItemsBaseContext.State(_category));
                    else
                        AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketBaseContext.State(_category));
                    break;
                case KindIds.GoldMoney:
                    AppViewModel.Forms.Open(FormType.BankForm, null);
                    break;

                case KindIds.UpgradeItems:
                    AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketBaseContext.State(Categories.UpgradeItems));
                    break;
            }
        }

        /// <summary>
        /// Closes first, then runs callbacks. Callback gets true. In the confirmation state,
        /// SuccessCallback runs only when MiniBankHelper.CheckAndOpen(Price) returns true; in other
        /// states it runs directly. A success callback replaces the missing-resources navigation.
        /// </summary>
        public void OnOkClick()
        {
            Close(true);
            if (CurrentState.Callback != null)
                CurrentState.Callback(true);
            if (CurrentState.SuccessCallback != null)
            {
                if (CurrentState.PopupState != State.PopupStates.PurchaseConfirmation || MiniBankHelper.CheckAndOpen(CurrentState.Price))
                    CurrentState.SuccessCallback();
            }
            else if (CurrentState.PopupState == State.PopupStates.MissingResources)
            {
                HandleMissingResourcesClick();
            }
        }

        public void OnClose()
        {
            // Passes false to Close and runs no callback, unlike the cancel button.
            Close(false);
        }

        /// <summary>
        /// Reports false to Callback; SuccessCallback is never called from here.
        /// </summary>
        public void OnCancelClick()
        {
            Close(true);
            if (CurrentState.Callback != null)
                CurrentState.Callback(false);
        }
    }
}
