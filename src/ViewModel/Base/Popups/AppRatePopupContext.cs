/*
 * Runs the app rating popup: the player picks a star rating, and submitting it leads to either a
 * store rating prompt or a support feedback prompt. Subscribe attaches OnRateChanged to the rating
 * and OnDisabled detaches it, so the rate button follows the rating only while the popup is
 * active. OnRate closes the popup, logs the rating and decides in _rateAppOnStore which prompt to
 * show. The prompt callbacks then log the answer and update the support counters that govern later
 * rate prompts.
 */
using System;
using Assets.Dependencies.Helpers;
using Assets.Model.Base;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Analytics.Data;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms;

namespace Assets.ViewModel.Base.Popups
{
    public class AppRatePopupContext : PopupContextRefreshable
    {
        private const string IOSOperationSystem = "iOS";
        private const string ApplicationRate = "Application rate";
        private const string RateText = "Player rate application";
        /// <summary>
        /// Set by OnRate and read later by the dialog callbacks, which log it alongside the rating.
        /// </summary>
        private bool _rateAppOnStore;
        public readonly StarsHolderContext StarsContext = new StarsHolderContext();
        public readonly BoolProperty EnableRateButton = new BoolProperty();

        public AppRatePopupContext()
        {
        }

        protected override void Subscribe(UserReadContext user)
        {
            base.Subscribe(user);
            StarsContext.Rating.OnChange += OnRateChanged;
            // Lets the player pick stars; each rating change then reaches OnRateChanged through
            // the subscription above.
            StarsContext.Set(new StarsHolderContext.State
            {
                IsCanSelectRating = true
            });
        }

        protected override void OnDisabled()
        {
            base.OnDisabled();
            StarsContext.Rating.OnChange -= OnRateChanged;
        }

        public void OnRateChanged()
        {
            // A rating of 0 means no star is chosen yet, so the button stays disabled.
            EnableRateButton.Set(StarsContext.Rating.Value > 0);
        }

        #region Commands

        public void OnRate()
        {
            ClosePopup();
            AppModel.Analytics.LogEvent(EventCategory.Rate.ToString(), RateText, ApplicationRate, StarsContext.Rating);
            // Defaults to the store path, so without a Rate feature setting, or with it disabled,
            // every rating leads to the store prompt.
            _rateAppOnStore = true;

            if (AppModel.Settings.Features.Rate != null && AppModel.Settings.Features.Rate.Enabled)
            {
                var rateLevel = AppModel.Settings.Features.Rate.RateLevel;
                // With RateLevel 4, a rating of 4 or 5 leads to the store prompt and a rating of 3
                // to the feedback prompt.
                _rateAppOnStore = StarsContext.Rating >= rateLevel;
            }

            if (_rateAppOnStore)
            {
                ShowRateConfirmation();
            }
            else
            {
                ShowReviewConfirmation();
            }
        }

        public void OnClose()
        {
            // Dismissing without rating counts as a negative result, as does declining the store
            // prompt.
            AppViewModel.Support.IncreaseNegativeResultsCounter();
            ClosePopup();
        }

        #endregion

        #region Internal

        private void ShowRateConfirmation()
        {
            // The message names the Apple store when DeviceManager reports "iOS" and the Play
            // store otherwise.
            AppViewModel.Dialogs.OpenMessageBox((DeviceManager.GetOperatingSystem().Equals(IOSOperationSystem))
                                                    ? Localizer.Instance.Localize("popups-appRatePopup-rateAppOnAppleStore")
                                                    : Localizer.Instance.Localize("popups-appRatePopup-rateAppOnPlayStore"),
                                                DialogResult.Yes | DialogResult.No, true, result =>
                                                {
                                                    if (result == DialogResult.Yes)
                                                    {
                                                        AppModel.Analytics.LogRateResult(RateType.WentToStoreAfterGoodRate, StarsContext.Rating, _rateAppOnStore);
                                                        // Accepting stops the rate alert from appearing
                                                        // again before the store is opened.
                                                        AppViewModel.Support.DoNotShowRateAlertAgain();
                                                        AppViewModel.Support.OpenNativeStore();
                                                    }
                                                    else
                                                    {
                                                        AppModel.Analytics.LogRateResult(RateType.ExitAfterGoodRate, StarsContext.Rating, _rateAppOnStore);
                                                        AppViewModel.Support.IncreaseNegativeResultsCounter();
                                                    }
                                                });
        }

        private void ShowReviewConfirmation()
        {
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-appRatePopup-leaveFeedbackViaHelpshift"), DialogResult.Yes | DialogResult.No, true,
                                                result =>
                                                {
                                                    // Runs for both answers, so after a low rating the
                                                    // alert is suppressed whether or not the player
                                                    // opens the support form.
                                                    AppViewModel.Support.DoNotShowRateAlertAgain();
                                                    if (result == DialogResult.Yes)
                                                    {
                                                        AppModel.Analytics.LogRateResult(RateType.WentToSupportAfterBadRate, StarsContext.Rating, _rateAppOnStore);

                                                        AppViewModel.KayakoSupport.OpenSupportForm();
                                                    }
                                                    else
                                                    {
                                                        AppModel.Analytics.LogRateResult(RateType.ExitAfterBadRate, StarsContext.Rating, _rateAppOnStore);
                                                    }
                                                });
        }

        #endregion
    }
}
