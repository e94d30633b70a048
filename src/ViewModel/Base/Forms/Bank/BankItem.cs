/*
 * Shows one in-app purchase product as a bank tile and starts its purchase. Set copies the
 * product's gold amount, tier, price, bonus text and badge into bindable properties and keeps the
 * product for later use. Refresh shows the bluelight point value for the product's price while a
 * bluelight is active. Once enabled by Subscribe, RefreshOnNormalized shows the remaining
 * gift-discount time. OnClickBuy either passes the stored product to the payments model or shows
 * an error popup when purchases are not possible.
 */
using Assets.Model.Base.Gameplay.Payments;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.Bank
{
    public class BankItem : RefreshableContext, ISettableContext<IapProduct>
    {
        /// <summary>
        /// Stored by Set and read by Refresh and OnClickBuy, so Set has to run before those for
        /// them to use a product.
        /// </summary>
        private IapProduct _product;
        public readonly BoolProperty BlueLightActive = new BoolProperty();

        public readonly IntProperty Tier = new IntProperty();
        public readonly LongProperty Amount = new LongProperty();
        public readonly StringProperty Price = new StringProperty();
        public readonly StringProperty OldPrice = new StringProperty();
        public readonly StringProperty BlueLightPoints = new StringProperty();
        public readonly StringProperty OfferValue = new StringProperty();
        public readonly StringProperty OfferTitle = new StringProperty();
        public readonly StringProperty SpecialOfferTime = new StringProperty();
        public readonly StringProperty DiscountAttempts = new StringProperty();
        public readonly BoolProperty DiscountAttemptsShow = new BoolProperty();
        public readonly BoolProperty IsRegularOffer = new BoolProperty();

        public BankItem()
        {
        }

        public void Set(IapProduct product)
        {
            // A null product leaves every property and the stored product exactly as the previous
            // Set left them.
            if (product == null)
            {
                return;
            }
            _product = product;
            Amount.Set(product.GoldMoney);
            // Shifts the product's tier down by one for the view, so PurchaseTier 3 gives Tier 2.
            Tier.Set(product.PurchaseTier - 1);

            if (!string.IsNullOrEmpty(product.Price))
            {
                Price.Set(product.Price);
            }
            else
            {
                // With no price string, builds one from the numeric amount, so an Amount of 4.99
                // shows as "4.99 USD".
                Price.Set(string.Format("{0} USD", product.Amount));
            }
            // A gold bonus takes precedence over an economy value; the tile counts as a regular
            // offer only when neither is positive.
            if (product.GoldMoneyBonus > 0L)
            {
                IsRegularOffer.Set(false);
                OfferValue.Set("+" + Localizer.Instance.Localize("forms-bank-free", product.GoldMoneyBonus));
            }
            else if (product.Economy > 0)
            {
                IsRegularOffer.Set(false);
                OfferValue.Set("+" + Localizer.Instance.Localize("forms-bank-economy", product.Economy));
            }
            else
            {
                IsRegularOffer.Set(true);
            }
            // The popular badge wins over the best-offer badge when both flags are set; with
            // neither, the title is emptied.
            if (product.IsPopularOffer)
            {
                OfferTitle.SetLocalizedValue("forms-bank-popular");
            }
            else if (product.IsBestOffer)
            {
                OfferTitle.SetLocalizedValue("forms-bank-bestOffer");
            }
            else
            {
                OfferTitle.Set(string.Empty);
            }
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.EnableOnNormalized(user);
        }

        /// <summary>
        /// The point count is worked out from the product's Amount, so this relies on Set having
        /// stored a product first.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            var bluelightState = user.Bluelight.GetActive();

            BlueLightActive.Set(bluelightState != null);
            if (bluelightState != null)
            {
                BlueLightPoints.Set(Localizer.Instance.Localize("controls-bluelight-coins", user.Bluelight.GetPointByPrice(_product.Amount)));
            }
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            // With no gift discount the method returns early and SpecialOfferTime keeps its
            // earlier text.
            if (user.GlobalEvents.GiftDiscount == null)
            {
                return;
            }

            var discountTime = GlobalEventsHelper.GetTreasureBoxOrGiftDiscountTime(user);

            // A missing or non-positive remaining time becomes an empty string, so an expired
            // discount shows no timer.
            var timeString = discountTime != null && discountTime.Value.TotalSeconds > 0
                ? FormatHelper.GetDateTimeString(discountTime.Value, DateFormatModes.ThreeValues, false)
                : string.Empty;

            SpecialOfferTime.Set(timeString);
        }

        public void OnClickBuy()
        {
            if (_product == null)
            {
                return;
            }
            // Only when the payments model reports that purchases are possible is the stored
            // product handed to PurchaseItem; otherwise the user sees an error.
            if (AppModel.Payments.CanMakePurchases())
            {
                AppModel.Payments.PurchaseItem(_product);
            }
            else
            {
                AppViewModel.ErrorAlerts.OpenSync(PopupType.ErrorPopup, new ErrorPopupContext.State
                {
                    Message = Localizer.Instance.Localize("forms-bank-purchasesNotAllowed"),
                    ErrorData = null,
                    Caption = null,
                    ErrorMessageType = ErrorType.Logic,
                    Buttons = ErrorDialogResult.Continue | ErrorDialogResult.Support,
                    OnDialogResult = result =>
                    {
                        // Choosing Support opens the support form; Continue just closes the popup.
                        if (result == ErrorDialogResult.Support)
                        {
                           AppViewModel.KayakoSupport.OpenSupportForm();
                        }
                        return;
                    },
                    TimeoutMs = 0
                });
            }
        }
    }
}
