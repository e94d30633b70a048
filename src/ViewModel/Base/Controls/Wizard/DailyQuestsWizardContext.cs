/*
 * Shows a single assistant popup about daily quests and ends as soon as the user enters the sector
 * or the global map, or opens a form other than ExpectedForm. Showing the DailyQuest step sets
 * ExpectedForm to None, so any form opened after that finishes the wizard.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    public class DailyQuestsWizardContext : BaseWizardContext
    {
        public DailyQuestsWizardContext()
        {
            ExpectedForm = FormType.QuestInfoForm;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }
        protected override void RefreshBySectorState(bool mode)
        {
            // Entering the sector ends the wizard; leaving it changes nothing.
            if (mode) DisableWizard();
        }
        protected override void RefreshByGlobalMapState(bool mode)
        {
            if (mode) DisableWizard();
        }
        private void DisableWizard()
        {
            // Unlike the other wizards, Step is not reset here; only ExpectedForm is restored
            // before the finished event is raised.
            ExpectedForm = FormType.QuestInfoForm;
            RaiseOnFinished();
        }
        protected override void RefreshByFormsState(IFormState state)
        {
            // Form closings and the expected form opening are ignored, so nothing here moves the
            // wizard forward.
            if (state.IsOpened && state.Type != ExpectedForm) 
            {
                DisableWizard();
            }
        }
        public override void SetWizardStep(WizardStep step)
        {
            Step = step;
            ScheduleStep();
        }
        
        private void ScheduleStep()
        {
            switch (Step)
            {
                case WizardStep.DailyQuest: 
                    SetDailyQuestStep();
                    break;
                case WizardStep.SectorNavigationDailyQuests: 
                    // This step is accepted but shows nothing.
                    break;
            }  
        }
        private void SetDailyQuestStep()
        {
            Parameters = new WizardPopupParams {
                ShowFullShade = true,
                ShowClickableBlocker = true,
                ShowNavigation = true, ShowAssistant = true,
                ShowNextButton = true, 
                NeedPlaySound = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = Localizer.Instance.Localize("controls-wizardPopup-dailyQuests"),
                Track = Localizer.Instance.Localize("sfm_38_dailyQuests_asset")
            };
            ExpectedForm = FormType.None;
            // ExpectedForm is set to None before the UI step is shown, so the next form that opens
            // ends the wizard.
            AppViewModel.Wizard.UImanager.SetStep (WizardStep.DailyQuest);
        }
    }
}
