/*
 * Runs a scripted series of assistant popups about the global mission form: intro, time, continue,
 * progress, trophies, radar and outro. SetWizardInitialStep shows the intro popup directly. Later
 * steps are chosen through SetWizardStep, called from outside or from the WizardCallback attached
 * to some steps, and shown by ScheduleStep, which fills Parameters and hands the step to the
 * wizard UI manager. The wizard ends when the global mission form closes, when any other form
 * opens, when the user enters the sector or the global map, or through the radar step's callback.
 */
using System;

using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;

using Localizer = Assets.Model.Base.Common.Localization.Localizer;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    public class GlobalMissionsWizard : BaseWizardContext
    {
        public GlobalMissionsWizard()
        {
            // Only the global mission form may open while the wizard runs; ResetWizard later
            // clears this to None.
            ExpectedForm = FormType.GlobalMissionForm;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }
        protected override void Refresh(UserReadContext user)
        {
            // Shows the current step again; no quest state is read.
            ScheduleStep();
        }
        protected override void RefreshBySectorState(bool mode)
        {
            if (mode) DisableWizard();
        }
        protected override void RefreshByGlobalMapState(bool mode)
        {
            if (mode) DisableWizard();
        }
        public override void SetWizardInitialStep()
        {
            // The intro is shown without storing a step, so Step keeps its value (None after
            // construction).
            SetGlobalMissionInfoStep();
        }
        protected override void RefreshByFormsState(IFormState state)
        {
            // Any form that opens and is not the global mission form ends the wizard.
            if (state.IsOpened && state.Type != ExpectedForm) 
            {
                DisableWizard();
                return;
            }
            switch(state.Type)
            {
                case FormType.GlobalMissionForm:
                    if (state.IsOpened) LastOpenedForm = FormType.GlobalMissionForm;
                    else 
                    {
                        // Closing the global mission form finishes the wizard before the closed
                        // form is recorded.
                        DisableWizard();
                        LastClosedForm = FormType.GlobalMissionForm;
                    }
                    break;
            }
        }
        public override void RefreshWizard()
        {
            MarkAsDirty();
        }
        public sealed override void ResetWizard()
        {
            // Unlike the constructor, this resets ExpectedForm to None.
            ExpectedForm = FormType.None;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }
        private void DisableWizard()
        {
            ResetWizard();
            RaiseOnFinished();
        }
        public override void SetWizardStep(WizardStep step)
        {
            Step = step;
            ScheduleStep ();
        }
        private void ScheduleStep()
        {
            // Steps not listed here, including None, show nothing.
            switch (Step)
            {
                case WizardStep.GlobalMissionInfo:
                    SetGlobalMissionInfoStep();
                    break;
                case WizardStep.GlobalMissionTime:
                    SetGlobalMissionTimeStep();
                    break;
                case WizardStep.GlobalMissionInfoContimue: 
                    SetGlobalMissionInfoContimueStep();
                    break;
                case WizardStep.GlobalMissionProgress: 
                    SetGlobalMissionProgressStep();
                    break;
                case WizardStep.GlobalMissionTrophies: 
                    SetGlobalMissionCurrentTrophiesStep();
                    break;

                case WizardStep.GlobalMissionRadar: 
                    SetGlobalMissionRadarStep();
                    break;
                case WizardStep.GlobalMissionOutro: 
                    SetGlobalMissionOutroStep();
                    break;
            }  
        }
        private void SetGlobalMissionInfoStep()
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
                Text =Localizer.Instance.Localize("controls-wizardPopup-globalMissionIntro"),
                Track = "sfm_GMStep1_asset"
            };
            // Only the popup is refreshed; no UI manager step is set for the intro.
            AppViewModel.Wizard.RefreshPopup ();
        }
        private void SetGlobalMissionTimeStep()
        {      
            // The time, progress and trophies steps share this layout: shaded UI, a full shade, a
            // blocker that is enabled after continuing, and two Next buttons.
            Parameters = new WizardPopupParams {
                ShadeUi = true,
                ShowFullShade = true,
                ShowClickableBlocker = true,
                EnableClickableBlockerAfterContinue = true,
                ShowAssistant = true,
                ShowNextButton = true, 
                ShowNextButton2 = true, 
                NeedPlaySound = true,
                Text =Localizer.Instance.Localize("controls-wizardPopup-globalMissionTime"),
                Track = "sfm_GMStep2_asset" 
            };
            AppViewModel.Wizard.UImanager.SetStep (WizardStep.GlobalMissionTime);
        }
        private void SetGlobalMissionInfoContimueStep()
        {
            Parameters = new WizardPopupParams {
                WizardCallback = ()=>SetWizardStep(WizardStep.GlobalMissionProgress),
                EnableSelectionArea = true, 
                ShowNavigation = true, 
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty
            };
            AppViewModel.Wizard.UImanager.SetStep (WizardStep.GlobalMissionInfoContimue );
        }
        private void SetGlobalMissionProgressStep()
        {
            Parameters = new WizardPopupParams {
                ShadeUi = true,
                ShowFullShade = true,
                ShowClickableBlocker = true,
                EnableClickableBlockerAfterContinue = true,
                ShowAssistant = true,
                ShowNextButton = true, 
                ShowNextButton2 = true, 
                NeedPlaySound = true,
                Text =Localizer.Instance.Localize("controls-wizardPopup-globalMissionProgress"),
                Track = "sfm_GMStep3_asset"
            };
            AppViewModel.Wizard.UImanager.SetStep (WizardStep.GlobalMissionProgress );
        }
        private void SetGlobalMissionCurrentTrophiesStep()
        {
            Parameters = new WizardPopupParams {
                ShadeUi = true,
                ShowFullShade = true,
                ShowClickableBlocker = true,
                EnableClickableBlockerAfterContinue = true,
                ShowAssistant = true, 
                ShowNextButton = true, 
                ShowNextButton2 = true,
                NeedPlaySound = true,
                Text =Localizer.Instance.Localize("controls-wizardPopup-globalMissionTrophies"),
                Track = "sfm_GMStep4_asset"
            };
            AppViewModel.Wizard.UImanager.SetStep (WizardStep.GlobalMissionTrophies );
        }
        private void SetGlobalMissionOutroStep()
        {
            Parameters = new WizardPopupParams {
                ShowFullShade = true,
                ShowClickableBlocker = true,
                ShowAssistanAfterContinue = true,
                ShowFullShadeAfterContinue = true,
                ShowAssistant = true,
                ShowNextButton = true,
                NeedPlaySound = true,
                Text =Localizer.Instance.Localize("controls-wizardPopup-globalMissionOutro"),
                Track = "sfm_GMStep5_asset"
            };
            // The UI step is set and the popup is then refreshed, both using the outro Parameters.
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.GlobalMissionOutro);
            AppViewModel.Wizard.RefreshPopup (); 
        }
        private void SetGlobalMissionRadarStep()
        {
            Parameters = new WizardPopupParams {
                WizardCallback = ()=>DisableWizard(),
                ShowFullShade = true, 
                ShowClickableBlocker = true, 
                EnableSelectionArea = true, 
                ShowNavigation = true, 
                ShowAssistant = true, 
                ShowNextButton = true, 
                NavArrowType = WizardPopupContext.ArrowType.Top,
                NeedPlaySound = true,
                Text =Localizer.Instance.Localize("controls-wizardPopup-globalMissionToRadar"),
                Track = "sfm_GMStep6_asset"
            };
            AppViewModel.Wizard.UImanager.SetStep (WizardStep.GlobalMissionRadar );
        }
    }
}
