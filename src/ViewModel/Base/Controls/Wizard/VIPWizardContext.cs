/*
 * Runs a VIP-status tutorial as a sequence of steps. Each step fills Parameters with a
 * WizardPopupParams (shading, blockers, assistant, buttons, localized text). The intro step then
 * refreshes the wizard popup; every later step passes its WizardStep to the UI manager.
 * SetWizardStep stores a step and ScheduleStep dispatches it, while Refresh replays whatever Step
 * holds. The tutorial ends by resetting its state and raising the finished event when sector or
 * global-map mode is entered, when a form other than ExpectedForm opens, or when the VIP status
 * form closes.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Navigation;
using static Assets.ViewModel.Base.Popups.WizardPopupContext;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    public class VIPWizardContext : BaseWizardContext
    {
        /// <summary>
        /// Step and PrevStep start at None, so ScheduleStep does nothing until SetWizardStep
        /// assigns a real step.
        /// </summary>
        public VIPWizardContext()
        {
            // The tutorial expects the VIP status form to be the one opened while it runs.
            ExpectedForm    = FormType.VipStatusForm;
            Step            = WizardStep.None;
            PrevStep        = WizardStep.None;
        }

        protected override void Refresh(UserReadContext user)
        {
            // Rebuilds the current step's parameters; with Step at None or any unlisted value
            // nothing changes.
            ScheduleStep();
        }

        protected override void RefreshBySectorState(bool mode)
        {
            // Only entering the mode (true) ends the tutorial; leaving it is ignored.
            if (mode)
            {
                DisableWizard();
            }
        }

        protected override void RefreshByGlobalMapState(bool mode)
        {
            if (mode)
            {
                DisableWizard();
            }
        }

        public override void SetWizardInitialStep()
        {
            // Builds the intro parameters directly without assigning Step, so Step keeps its
            // previous value, which is None after construction.
            SetVipIntroStep();
        }

        protected override void RefreshByFormsState(IFormState state)
        {
            if (state.IsOpened)
            {
                // Any opened form that differs from ExpectedForm ends the tutorial at once and
                // skips the switch below.
                if (state.Type != ExpectedForm)
                {
                    DisableWizard();
                    return;
                }
            }

            // Reached for closed forms and for the expected form opening; only VipStatusForm is
            // handled, and other types have no effect.
            switch (state.Type)
            {
                case FormType.VipStatusForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.VipStatusForm;
                    }
                    else
                    {
                        // Closing the VIP form ends the tutorial; DisableWizard runs before
                        // LastClosedForm is recorded.
                        DisableWizard();
                        LastClosedForm = FormType.VipStatusForm;
                    }
                    break;
            }
        }

        /// <summary>
        /// Триггер для обновления визарда во время его работы.
        /// </summary>
        public override void RefreshWizard()
        {
            MarkAsDirty();
        }

        /// <summary>
        /// Сброс состояния визарда к начальному
        /// </summary>
        public sealed override void ResetWizard()
        {
            // ExpectedForm becomes None here rather than returning to VipStatusForm as set in the
            // constructor, so later form checks compare against None.
            ExpectedForm = FormType.None;
            Step         = WizardStep.None;
            PrevStep     = WizardStep.None;
        }

        private void DisableWizard()
        {
            // The reset comes before the finished event, so its handlers already see Step and
            // ExpectedForm as None.
            ResetWizard();
            RaiseOnFinished();
        }

        public override void SetWizardStep(WizardStep step)
        {
            // PrevStep is left unchanged here; only Step is updated before dispatch.
            Step = step;

            ScheduleStep();
        }

        private void ScheduleStep()
        {
            // WizardStep values not listed here, including None, leave Parameters and the UI
            // untouched.
            switch (Step)
            {
                case WizardStep.VipIntro:
                    SetVipIntroStep();
                    break;
                case WizardStep.VipLevel:
                    SetVipLevelStep();
                    break;
                case WizardStep.VipPoints:
                    SetVipPointsStep();
                    break;
                case WizardStep.VipActivationOrPurchase:
                    SetVipActivationOrPurchaseStep();
                    break;
                case WizardStep.VipBonuses:
                    SetVipBonusesStep();
                    break;
            }
        }

        private void SetVipIntroStep()
        {
            Parameters = new WizardPopupParams
            {
                ShowFullShade = true,
                ShowClickableBlocker = true,

                ShowAssistanAfterContinue = true,
                ShowFullShadeAfterContinue = true,

                ShowAssistant = true,
                ShowNextButton = true,
                NeedPlaySound = true,
                Text = Localizer.Instance.Localize("controls-wizardPopup-vipIntro")
            };

            // The intro is the one step that refreshes the popup directly instead of handing a
            // step to UImanager.
            AppViewModel.Wizard.RefreshPopup();
        }

        private void SetVipLevelStep()
        {
            // The level, points and activation steps use the same flags and differ only in text
            // and step: shaded UI, a second next button, and a blocker re-enabled after continue.
            Parameters = new WizardPopupParams
            {
                ShadeUi                          = true,
                ShowFullShade                    = true,
                ShowClickableBlocker             = true,
                EnableClickableBlockerAfterContinue = true,
                
                ShowAssistant                    = true,
                ShowNextButton                   = true,
                ShowNextButton2                  = true,
                NeedPlaySound                    = true,
                Text = Localizer.Instance.Localize("controls-wizardPopup-vipLevel")
            };

            AppViewModel.Wizard.UImanager.SetStep(WizardStep.VipLevel);
        }

        private void SetVipPointsStep()
        {
            Parameters = new WizardPopupParams
            {
                ShadeUi                          = true,
                ShowFullShade                    = true,
                ShowClickableBlocker             = true,
                EnableClickableBlockerAfterContinue = true,

                ShowAssistant                    = true,
                ShowNextButton                   = true, 
                ShowNextButton2                  = true,
                NeedPlaySound                    = true,
                Text = Localizer.Instance.Localize("controls-wizardPopup-vipPoints")
            };

            AppViewModel.Wizard.UImanager.SetStep(WizardStep.VipPoints);
        }

        private void SetVipActivationOrPurchaseStep()
        {
            Parameters = new WizardPopupParams
            {
                ShadeUi                          = true,
                ShowFullShade                    = true,
                ShowClickableBlocker             = true,
                EnableClickableBlockerAfterContinue = true,

                ShowAssistant                    = true,
                ShowNextButton                   = true, 
                ShowNextButton2                  = true,
                NeedPlaySound                    = true,
                Text = Localizer.Instance.Localize("controls-wizardPopup-vipActivationOrPurchase")
            };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.VipActivationOrPurchase);
        }

        private void SetVipBonusesStep()
        {
            // Unlike the steps before it, the bonuses step shows no clickable blocker and does not
            // shade the UI; instead it enables a selection area and a navigation arrow pointing
            // up.
            Parameters = new WizardPopupParams
            {
                ShowFullShade                    = true,
                EnableSelectionArea              = true,

                ShowAssistant                    = true,
                ShowNextButton                   = true,
                ShowNavigation                   = true,
                NavArrowType                     = ArrowType.Top,
                NeedPlaySound                    = true,
                Text = Localizer.Instance.Localize("controls-wizardPopup-vipBonuses")
            };

            AppViewModel.Wizard.UImanager.SetStep(WizardStep.VipBonuses);
        }
    }
}
