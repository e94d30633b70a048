/*
 * On click, when no wizard is active, opens the wizard popup with help text for the form currently
 * open. The text key starts as TextKey and is replaced by a key chosen from the current tab for
 * the VIP status and user info forms; any other form keeps TextKey. The popup locks the UI, shows
 * a full shade and a close button, and shows either the big or the small assistant.
 */
using Assets.Model.Base.Common.Localization;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Nords.Forms.UserInfo;
using Assets.Views.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.VipStatus;
using UnityEngine;

namespace Assets.Views.Nords.Controls.Wizard2.Helpers
{
    public class WizardFormHelper : MonoBehaviour
    {
        public string TextKey;
        /// <summary>
        /// Picks which assistant is shown; the other one is hidden.
        /// </summary>
        public bool BigAssistant = true;

        protected void OnClick()
        {
            if (SingletonBehavior<WizardManager2>.Instance.HasActiveWizard)
                return;

            HandleCurrentForm();
        }

        private void HandleCurrentForm()
        {
            var textKey = TextKey;
            var form = AppViewModel.Forms.CurrentForm;

            // Without a current form or context state, TextKey is used as is.
            if (form != null && form.CurrentContextState != null)
            {
                switch (form.Type)
                {
                    case FormType.VipStatusForm:
                        textKey = ProcessVipForm(form.CurrentContextState);
                        break;
                    case FormType.CurrentUserInfoForm:
                        textKey = ProcessUserInfoForm(form.CurrentContextState);
                        break;

                }
            }

            SingletonBehavior<WizardManager2>.Instance.Popup.Open(new WizardStepUIState
            {
                Text = Localizer.Instance.Localize(textKey),
                LockUi = true, ShowFullShade = true, ShowCloseButton = true,
                ShowBigAssistant = BigAssistant, ShowSmallAssistant = !BigAssistant
            });
        }

        private string ProcessVipForm(object rawState)
        {
            // A state of another type, or a tab without a case, yields string.Empty, which
            // replaces TextKey instead of falling back to it.
            var state = rawState as VipStatusContext.State;
            if (state == null)
                return string.Empty;

            switch (state.TabToOpen)
            {
                case VipStatusContext.Tab.DailyLoyalty:
                    return "controls-wizardPopup-loyaltyIntro";
                case VipStatusContext.Tab.Vip:
                    return "controls-wizardPopup-vipIntro";
            }

            return string.Empty;
        }

        private string ProcessUserInfoForm(object rawState)
        {
            var state = rawState as NordsUserInfoContext.State;
            if (state == null)
                return string.Empty;

            // Inventory, Profile and Skills each map to their own key; other tabs give
            // string.Empty.
            switch (state.TabToOpen)
            {
                case NordsUserInfoContext.Tab.Inventory:
                    return "forms-formHero_helpEquipment";
                case NordsUserInfoContext.Tab.Profile:
                    return "controls-wizardPopup-userInfoAssistantOnly";
                case NordsUserInfoContext.Tab.Skills:
                    return "forms-formHero_helpSkills";
            }

            return string.Empty;
        }
    }
}
