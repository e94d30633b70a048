/*
 * Points the user either at quest rewards or at a recommended quest, depending on whether any
 * quest is completed, and checks again whenever quest states change. Refresh asks the user's
 * quests for completed ones, CheckCompletedQuests picks the step, and ScheduleStep shows it
 * through the wizard UI manager. Entering the sector or the global map, or opening a form other
 * than ExpectedForm, ends the wizard.
 */
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    public class DefaultWizardContext : BaseWizardContext
    {
        public DefaultWizardContext()
        {
            ExpectedForm = FormType.QuestInfoForm;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }
        protected override void Subscribe(UserReadContext user)
        {
            // Subscribes to the collection-wide StatesChanged event, so a change to any quest
            // leads to a refresh.
            Subscriber.Enable(user.Quests.StatesChanged);
        }
        protected override void Refresh(UserReadContext user)
        {
            // Any() stops at the first completed quest, because only whether one exists matters.
            CheckCompletedQuests(user.Quests.GetCompletedQuests().Any());
        }
        protected override void RefreshBySectorState(bool mode)
        {
            if (mode) DisableWizard();
        }
        protected override void RefreshByGlobalMapState(bool mode)
        {
            if (mode) DisableWizard();
        }
        protected override void RefreshByFormsState(IFormState state)
        {
            if (state.IsOpened && state.Type != ExpectedForm) 
            {
                DisableWizard();
            }
        }
        private void DisableWizard()
        {
            // ExpectedForm is left at None rather than reset to the quest info form, and Step is
            // kept.
            ExpectedForm = FormType.None;
            RaiseOnFinished();
        }
        public override void SetWizardStep(WizardStep step)
        {
            Step = step;
            ScheduleStep();
        }
        /// <summary>
        /// Starts at Reward with an upward arrow; nothing is displayed until ScheduleStep runs.
        /// </summary>
        public override void SetWizardInitialStep(object state)
        {
            Parameters = new WizardPopupParams {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty
            };
            Step = WizardStep.Reward;
            ExpectedForm = FormType.None;
        }
        private void CheckCompletedQuests(bool hasCompletedQuests)
        {
            // Cases: with completed quests at AllTutorialQuestsCompleted the step is kept; with
            // none at that step the wizard ends; otherwise completed quests lead to
            // QuestsRewardPointer and none lead to RecommendedQuest. For example, at Reward with
            // one completed quest, the step becomes QuestsRewardPointer.
            if (hasCompletedQuests && Step == WizardStep.AllTutorialQuestsCompleted) return;
            if (!hasCompletedQuests && Step == WizardStep.AllTutorialQuestsCompleted) DisableWizard();
            else SetWizardStep(hasCompletedQuests ? WizardStep.QuestsRewardPointer : WizardStep.RecommendedQuest);
        }
        private void ScheduleStep()
        {
            switch (Step)
            {
                case WizardStep.QuestsRewardPointer: 
                    SetQuestsRewardPointerStep();
                    break;
                case WizardStep.RecommendedQuest:
                    SetRecommendedQuestStep();
                    break;
                case WizardStep.AllTutorialQuestsCompleted:
                    SetAllTutorialQuestsCompletedStep();
                    break;
                case WizardStep.Reward:
                    SetRewardStep();
                    break;
            }  
        }
        private void SetRewardStep()
        {
            Parameters = new WizardPopupParams {
                ShowNavigation = true,  
                NavArrowType = WizardPopupContext.ArrowType.Top
            };
            AppViewModel.Wizard.UImanager.SetStep (WizardStep.Reward);
        }
        private void SetQuestsRewardPointerStep()
        {
            Parameters = new WizardPopupParams {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top
            };
            AppViewModel.Wizard.UImanager.SetStep (WizardStep.QuestsRewardPointer);
        }
        private void SetRecommendedQuestStep()
        {
            // The popup is closed before only the navigation pointer is shown.
            AppViewModel.Wizard.ClosePopup();
            Parameters = new WizardPopupParams {ShowNavigation = true};
            AppViewModel.Wizard.UImanager.SetStep (WizardStep.RecommendedQuest);
        }
        private void SetAllTutorialQuestsCompletedStep()
        {
            Parameters = new WizardPopupParams {
                ShowClickableBlocker2 = true,
                ShowFullShade = true,
                ShowAssistant = true,
                ShowCloseButton = true,
                NeedPlaySound = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = Model.Base.Common.Localization.Localizer.Instance.Localize("controls-wizardPopup-allTutorialQuestsCompleted")
            };
            // Shown under the QuestsRewardPointer UI step, while using its own localized text and
            // close button.
            AppViewModel.Wizard.UImanager.SetStep (WizardStep.QuestsRewardPointer);
        }
    }
}
