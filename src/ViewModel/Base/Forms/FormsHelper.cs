/*
 * Static checks run before opening the radar and bank screens. Each returns whether the caller may
 * go on, and on refusal shows an alert, a message box or another form instead.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.BuildingShop;
using Assets.ViewModel.Base.Popups;
using System.Linq;

namespace Assets.ViewModel.Base.Forms
{
    public static class FormsHelper
    {
        /// <summary>
        /// Returns true when the sector has an industrial radar building. Otherwise it returns
        /// false at once, and the alert it opens lets OK lead to the building shop aimed at a slot
        /// for the radar.
        /// </summary>
        public static bool RadarValidateOpend(UserReadContext user)
        {
            var radar = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdIndustrialRadar);
            if (radar == null)
            {
                AppViewModel.Alerts.Open(PopupType.AlertPopup, new AlertPopupContext.State
                {
                    Buttons = DialogResult.Ok,
                    FirstButtonText = Localizer.Instance.Localize("forms-radar-radarMissingGoToBuildingShop"),
                    IsCancellable = true,
                    Message = Localizer.Instance.Localize("forms-radar-openRadarMissingError"),
                    OnDialogResult = result =>
                    {
                        if (result == DialogResult.Ok)
                        {
                            int? targetSlot;
                            // The callback runs after this method has returned, so it opens and
                            // disposes its own user read context instead of using the one passed
                            // in.
                            using (var userContext = AppModel.ReadUser())
                            {
                                targetSlot = userContext.Sector.GetTargetSlot(BuildingTypeId.BuildingIdIndustrialRadar);
                            }
                            AppViewModel.Forms.Open(FormType.BuildingShopForm, new BuildingShopContext.State
                            {
                                SlotId = targetSlot,
                            });
                        }
                    }
                });
            }

            return radar != null;
        }

        /// <summary>
        /// Returns true only when the bank isn't already the current form, no treasure refresh is
        /// pending and at least one product is visible for the user.
        /// </summary>
        public static bool IsBankCanBeShown(UserReadContext user)
        {
            var currentForm = AppViewModel.Forms.CurrentForm;
            if (currentForm != null && currentForm.Type == FormType.BankForm)
            {
                return false;
            }

            // A treasure without a gift discount sends the user to the treasure box form instead,
            // unless that form is already shown; the bank is refused either way.
            var treasureRefresh = user.GlobalEvents.Treasure != null && user.GlobalEvents.GiftDiscount == null;
            if (treasureRefresh)
            {
                if (currentForm != null && currentForm.Type == FormType.TreasureBoxForm)
                {
                    return false;
                }
                AppViewModel.Forms.Open(FormType.TreasureBoxForm);
                return false;
            }

            var products = AppModel.Payments.GetVisibleProducts(user);
            if (products != null && products.Any())
            {
                return true;
            }

            // A null or empty product list ends here with a not-available message.
            AppViewModel.Dialogs.OpenMessageBox(Localizer.SafeLocalize("forms-bank-notAvailable"), DialogResult.Ok, true);
            return false;
        }
    }
}
