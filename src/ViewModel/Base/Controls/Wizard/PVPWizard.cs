/*
 * Drives a PVP tutorial as a fixed chain of popup steps, from intro through time, continue,
 * progress, trophies and outro to the global map. The current Step picks which popup parameters
 * ScheduleStep builds; most steps then hand that step to UImanager, while the intro and outro also
 * ask the popup to refresh. Steps advance through SetWizardStep, which is called from outside or
 * from popup callbacks. Opening a form other than ExpectedForm, closing the PVP quest form, or
 * entering the sector or global map view resets the wizard and raises the finished event.
 */
using System;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls.Wizard;
using Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    using Localization = Assets.Model.Base.Common.Localization;
    public class PVPWizard : BaseWizardContext
    {
		/// <summary>
		/// Step starts at None, which ScheduleStep does not handle, so nothing is shown until a
		/// step is set.
		/// </summary>
		public PVPWizard()
        {
            ExpectedForm = FormType.GlobalMissionForm;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        #region implemented abstract members of BaseModelDrivenViewModel

        /// <summary>
        /// Each refresh rebuilds the popup for whatever Step currently holds; with Step None this
        /// does nothing.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            ScheduleStep();
        }

        /// <summary>
        /// Switching into the sector view ends the tutorial; switching out of it is ignored.
        /// </summary>
        protected override void RefreshBySectorState(bool mode)
        {
            if (mode)
            {
                DisableWizard();
            }
        }

        /// <summary>
        /// Switching into the global map view also ends the tutorial, so the PVP steps only run
        /// while neither view is active.
        /// </summary>
        protected override void RefreshByGlobalMapState(bool mode)
        {
            if (mode)
            {
                DisableWizard();
            }
        }
        /// <summary>
        /// Builds the intro popup directly without assigning Step, so Step keeps its earlier value,
        /// None after construction, and a later Refresh will not rebuild the intro.
        /// </summary>
        public override void SetWizardInitialStep()
        {
            SetPVPIntrooStep();  
        }

        protected override void RefreshByFormsState(IFormState state)
        {
            // Any form other than ExpectedForm that opens ends the wizard before the switch below
            // runs.
            if (state.IsOpened && state.Type != ExpectedForm)
            {
                DisableWizard();
                return;
            }

            switch (state.Type)
            {
                case FormType.PvpQuestForm:
                    // This branch is only reached when ExpectedForm is PvpQuestForm; with
                    // GlobalMissionForm expected, the guard above has already returned.
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.PvpQuestForm;
                    }
                    else
                    {
                        DisableWizard();
                        LastClosedForm = FormType.PvpQuestForm;
                    }
                    break;
            }
        }

        #endregion

        #region implemented abstract members of BaseWizardContext

        public override void RefreshWizard()
        {
           MarkAsDirty();
        }

        /// <summary>
        /// Clears ExpectedForm to None as well as both steps, so after a reset any opened form with
        /// a type other than None trips the guard in RefreshByFormsState.
        /// </summary>
        public sealed override void ResetWizard()
        {
            ExpectedForm = FormType.None;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        #endregion
        /// <summary>
        /// The reset happens before RaiseOnFinished is called.
        /// </summary>
        private void DisableWizard()
        {
            ResetWizard();
            RaiseOnFinished();
        }

        /// <summary>
        /// Unlike some other wizards, PrevStep is not updated here, so it keeps whatever value it
        /// had before.
        /// </summary>
        public override void SetWizardStep(WizardStep step)
        {
            Step = step;
            ScheduleStep();
        }


        private void ScheduleStep()
        {
            // Any step not listed, including None, leaves Parameters and the UI unchanged.
            switch (Step)
            {
                case WizardStep.PVPIntro:
                    SetPVPIntrooStep();
                    break;
                case WizardStep.PVPTime:
                    SetPVPTimeStep();
                    break;
                case WizardStep.PVPContinue:
                    SetPVPContinueStep();
                    break;

                case WizardStep.PVPProgress:
                    SetPVPProgressStep();
                    break;
                case WizardStep.PVPTrophies:
                    SetPVPTrophiesStep();
                    break;

                case WizardStep.PVPOutro:
                    SetPVPOutroStep();
                    break;

                case WizardStep.PVPGlobalMap:
                    SetPVPGlobalMapStep();
                    break;
            }
        }

        private void SetPVPIntrooStep()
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
                Text = Localization.Localizer.Instance.Localize("controls-wizardPopup-pvpIntro"),
            };
            
            // The intro is not passed to UImanager.SetStep; only the popup is refreshed with the
            // new parameters.
            AppViewModel.Wizard.RefreshPopup();
        }

        private void SetPVPTimeStep()
        {
            Parameters = new WizardPopupParams
            {
                ShadeUi = true,
                ShowFullShade = true,
                ShowClickableBlocker = true,
                EnableClickableBlockerAfterContinue = true,
                ShowAssistant = true,
                ShowNextButton = true,
                ShowNextButton2 = true,
                NeedPlaySound = true,
                Text = Localization.Localizer.Instance.Localize("controls-wizardPopup-pvpTime"),
            };

            AppViewModel.Wizard.UImanager.SetStep(WizardStep.PVPTime);
        }

        private void SetPVPContinueStep()
        {
            Parameters = new WizardPopupParams
            {
                WizardCallback = () =>
                {
                    SetWizardStep(WizardStep.PVPProgress);
                },
                EnableSelectionArea = true,
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty,
            };

            AppViewModel.Wizard.UImanager.SetStep(WizardStep.PVPContinue);
        }

        private void SetPVPProgressStep()
        {
            Parameters = new WizardPopupParams
            {
                ShadeUi = true,
                ShowFullShade = true,
                ShowClickableBlocker = true,
                EnableClickableBlockerAfterContinue = true,
                ShowAssistant = true,
                ShowNextButton = true,
                ShowNextButton2 = true,
                NeedPlaySound = true,
                Text = Localization.Localizer.Instance.Localize("controls-wizardPopup-pvpProgress"),
            };

            AppViewModel.Wizard.UImanager.SetStep(WizardStep.PVPProgress);
        }
        private void SetPVPTrophiesStep()
        {
            Parameters = new WizardPopupParams
            {
                ShadeUi = true,
                ShowFullShade = true,
                ShowClickableBlocker = true,
                EnableClickableBlockerAfterContinue = true,
                ShowAssistant = true,
                ShowNextButton = true,
                ShowNextButton2 = true,
                NeedPlaySound = true,
                Text = Localization.Localizer.Instance.Localize("controls-wizardPopup-pvpTrophies"),
            };

            AppViewModel.Wizard.UImanager.SetStep(WizardStep.PVPTrophies);
        }

        private void SetPVPOutroStep()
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
                Text = Localization.Localizer.Instance.Localize("controls-wizardPopup-pvpOutro"),
            };

            // The outro sets the UI step and also refreshes the popup, unlike the time, continue,
            // progress and trophies steps, which only set the UI step.
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.PVPOutro);
            AppViewModel.Wizard.RefreshPopup();
        }

        private void SetPVPGlobalMapStep()
        {
            Parameters = new WizardPopupParams
            {
                WizardCallback = () =>
                {
                  // The global map step is the last one: its callback ends the wizard instead of
                  // advancing.
                  DisableWizard();
                },
                ShowFullShade = true,
                ShowClickableBlocker = true,
                EnableSelectionArea = true,
                ShowNavigation = true,
                ShowAssistant = true,
                ShowNextButton = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                NeedPlaySound = true,
                Text = Localization.Localizer.Instance.Localize("controls-wizardPopup-pvpGlobalMap"),
            };

            AppViewModel.Wizard.UImanager.SetStep(WizardStep.PVPGlobalMap);
        }
    }
}
