/*
 * Leads the player from a ratings quest to the ratings form and, once the quest is completed, back
 * toward the sector's quests. SetWizardInitialStep points at the ratings entry in the sector and
 * expects the ratings form. SetQuestState switches to the quest info step, or ends the wizard for
 * a completed quest. Refresh either rebuilds the current step or handles completion, and the
 * sector, global map and form handlers advance or end the flow. Ending the wizard restores
 * QuestInfoForm as the expected form.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    public class RatingsWizardContext : BaseWizardContext
    {
        public RatingsWizardContext()
        {
            ExpectedForm = FormType.QuestInfoForm;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }
        public override void SetQuestState(UserReadContext user, UserRef<QuestState> state)
        {
            RefState = state;

            // A quest that is already completed ends the wizard at once.
            if (GetQuestState(user).StateId == QuestStateId.Completed)
            {
                DisableWizard();
                return;
            }

            Step = WizardStep.QuestInfo;
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Quests.QuestStateChanged);
        }
        protected override void Refresh(UserReadContext user)
        {
            if (!RefState.IsNull && GetQuestState(user).StateId == QuestStateId.Completed)
            {
                // On completion the ratings form popup is refreshed with empty text, then Step is
                // moved on without scheduling it, so the quests arrow waits until the sector view
                // becomes active.
                SetWizardStep(WizardStep.RatingsForm);
                Step = WizardStep.SectorNavigationQuests;
            }
            else
            {
                ScheduleStep();
            }
        }
        protected override void RefreshBySectorState(bool mode)
        {
            // Shows the quests arrow when entering the sector after completion; other steps and
            // leaving the sector are ignored.
            if (mode && Step == WizardStep.SectorNavigationQuests)
            {
                SetWizardStep(Step);
            }
        }

        protected override void RefreshByGlobalMapState(bool mode)
        {
            if (mode)
            {
                // Opening the global map ends the wizard.
                DisableWizard();
            }
        }
        protected override void RefreshByFormsState(IFormState state)
        {
            // Any form other than ExpectedForm that opens ends the wizard.
            if (state.IsOpened && state.Type != ExpectedForm)
            {
                DisableWizard();
                return;
            }

            switch (state.Type)
            {
                case FormType.RatingsForm:
                    if (state.IsOpened)
                    {
                        // The wizard popup is closed as soon as the ratings form opens.
                        AppViewModel.Wizard.ClosePopup();
                        LastOpenedForm = FormType.RatingsForm;
                    }
                    else
                    {
                        LastClosedForm = FormType.RatingsForm;
                    }
                    break;
                case FormType.QuestInfoForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.QuestInfoForm;
                    }
                    else
                    {
                        // Closing quest info keeps the wizard alive only at the ratings navigation
                        // step, where the ratings form becomes expected and a refresh is
                        // requested.
                        if (Step != WizardStep.SectorNavigationRatings)
                        {
                            DisableWizard();
                            return;
                        }
                        ExpectedForm = FormType.RatingsForm;
                        AppViewModel.Wizard.ClosePopup();
                        MarkAsDirty();
                        LastClosedForm = FormType.QuestInfoForm;
                    }
                    break;
            } 
        }

        private void DisableWizard()
        {
            // The expected form goes back to QuestInfoForm, the same value the constructor sets,
            // before the finished event is raised.
            ExpectedForm = FormType.QuestInfoForm;
            RaiseOnFinished();
        }

        public override void SetWizardStep(WizardStep step)
        {
            Step = step;
            ScheduleStep();
        }
        public override void SetWizardInitialStep()
        {
            Parameters = new WizardPopupParams { Text = string.Empty };
            ExpectedForm = FormType.RatingsForm;
            // Sets the step directly without ScheduleStep; its arrow is shown on the next refresh.
            Step = WizardStep.SectorNavigationRatings;
        }

        private void ScheduleStep()
        {
            // Steps not listed, including None, leave the popup unchanged.
            switch (Step)
            {
                case WizardStep.SectorNavigationQuests:
                    SetQuestsStep();
                    break;
                case WizardStep.QuestInfo:
                    SetQuestInfoStep();
                    break;

                case WizardStep.SectorNavigationRatings:
                    SetSectorNavigationRatingsStep();
                    break;
                case WizardStep.RatingsForm:
                    SetRatingsFormStep();
                    break;
            }
        }

        private void SetQuestInfoStep()
        {
            Parameters = new WizardPopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty
            };

            AppViewModel.Wizard.UImanager.SetStep(WizardStep.QuestInfo);
        }

        private void SetSectorNavigationRatingsStep()
        {
            Parameters = new WizardPopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty
            };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.SectorNavigationRatings);
        }

        private void SetRatingsFormStep()
        {
            Parameters = new WizardPopupParams
            {
                Text = string.Empty
            };
            // Refreshes the popup instead of setting a UI step, since the ratings form itself is
            // already showing.
            AppViewModel.Wizard.RefreshPopup();
        }

        private void SetQuestsStep()
        {
            Parameters = new WizardPopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Right,
                Text = string.Empty
            };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);
        }
    }
}
