/*
 * Runs a guided walkthrough for a tech element quest, from quest info to the mail form. It then
 * goes to the mail's scientific tab and a report, through tech info, and finally points back at
 * the quests list. SetQuestState starts at QuestInfo unless the quest is already completed, and
 * SetWizardInitialStep moves it to SectorNavigationMail, waiting for MailForm. Form events in
 * RefreshByFormsState and sector events in RefreshBySectorState advance Step or end the guide.
 * LastClosedForm links the two, since the scientific tab step needs the quest info form to have
 * closed first. ScheduleStep maps Step to the setter that fills Parameters and updates the UI
 * manager.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    public class TechElementWizardContext : BaseWizardContext
    {
        public TechElementWizardContext()
        {
            ExpectedForm = FormType.QuestInfoForm;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        /// <summary>
        /// The quest reference is stored before GetQuestState reads it. A completed quest ends the
        /// guide, and any other state starts at QuestInfo.
        /// </summary>
        public override void SetQuestState(UserReadContext user, UserRef<QuestState> state)
        {
            RefState = state;

            if (GetQuestState(user).StateId == QuestStateId.Completed)
            {
                DisableWizard();
                return;
            }
            Step = WizardStep.QuestInfo;
        }

        /// <summary>
        /// Reschedules the current Step. It needs no user data, so the context passed in is unused.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            ScheduleStep();
        }

        /// <summary>
        /// Entering the sector is the only case handled. Leaving it returns at once.
        /// </summary>
        protected override void RefreshBySectorState(bool mode)
        {
            if (!mode)
            {
                return;
            }
            // At the quests step, entering the sector shows the quests arrow.
            if (Step == WizardStep.SectorNavigationQuests)
            {
                SetWizardStep(Step);
                // Set after scheduling. With ExpectedForm None, the guard in RefreshByFormsState
                // ends the guide on any form that opens.
                ExpectedForm = FormType.None;
            }
            else if (Step != WizardStep.SectorNavigationMail)
            {
                // SectorNavigationMail is the other step that survives entering the sector. Every
                // other step ends the guide.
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

        /// <summary>
        /// Opening events must match ExpectedForm. Closing events go straight to the switch.
        /// </summary>
        protected override void RefreshByFormsState(IFormState state)
        {
            // For example, while ExpectedForm is MailForm, opening TechInfoForm ends the guide.
            if (state.IsOpened && state.Type != ExpectedForm)
            {
                DisableWizard();
                return;
            }
            switch (state.Type)
            {
                case FormType.MailForm:
                    {
                        if (state.IsOpened)
                        {
                            LastOpenedForm = FormType.MailForm;
                            // LastClosedForm is QuestInfoForm only after quest info closed during
                            // the SectorNavigationMail step. So the mail must have been reached
                            // from quest info to advance.
                            if (LastClosedForm == FormType.QuestInfoForm)
                            {
                                AppViewModel.Wizard.ClosePopup();
                                // Moves to the scientific tab and schedules it right away, with a
                                // left arrow.
                                SetWizardStep(WizardStep.ScientificTab);
                            }
                            break;
                        }
                        LastClosedForm = FormType.MailForm;
                        // ExpectedForm becomes TechInfoForm only in the first report step. Closing
                        // mail before that ends the guide.
                        if (ExpectedForm != FormType.TechInfoForm)
                        {
                            DisableWizard();
                        }
                        break;
                    }
                case FormType.QuestsForm:
                    {
                        if (state.IsOpened)
                        {
                            LastOpenedForm = FormType.QuestsForm;
                            break;
                        }
                        LastClosedForm = FormType.QuestsForm;
                        break;
                    }
                case FormType.QuestInfoForm:
                    {
                        if (state.IsOpened)
                        {
                            LastOpenedForm = FormType.QuestInfoForm;
                            break;
                        }
                        // Closing quest info at any step other than SectorNavigationMail ends the
                        // guide. LastClosedForm is not updated on that path.
                        if (Step != WizardStep.SectorNavigationMail)
                        {
                            DisableWizard();
                            break;
                        }
                        // The popup is closed and the context is marked dirty, so the mail step is
                        // shown again on refresh.
                        AppViewModel.Wizard.ClosePopup();
                        RefreshWizard();
                        // Recording this is what later lets opening mail advance to the scientific
                        // tab.
                        LastClosedForm = FormType.QuestInfoForm;
                        break;
                    }
                case FormType.TechInfoForm:
                    {
                        if (state.IsOpened)
                        {
                            LastOpenedForm = FormType.TechInfoForm;
                            // With ExpectedForm None, any further form opening ends the guide.
                            ExpectedForm = FormType.None;
                            Parameters = new WizardPopupParams
                                         {
                                             Text = string.Empty
                                         };
                            AppViewModel.Wizard.RefreshPopup();
                            // Step is assigned without scheduling. The quests arrow appears when
                            // RefreshBySectorState sees the sector entered at this step.
                            Step = WizardStep.SectorNavigationQuests;
                            break;
                        }
                        LastClosedForm = FormType.TechInfoForm;
                        break;
                    }
            }
        }

        public override void RefreshWizard()
        {
            MarkAsDirty();
        }

        /// <summary>
        /// Puts ExpectedForm back to its constructor value, then raises the finished event.
        /// </summary>
        private void DisableWizard()
        {
            ExpectedForm = FormType.QuestInfoForm;
            RaiseOnFinished();
        }

        /// <summary>
        /// Assigns the step and schedules it at once. Steps with no case in ScheduleStep only
        /// change Step.
        /// </summary>
        public override void SetWizardStep(WizardStep step)
        {
            Step = step;
            ScheduleStep();
        }

        /// <summary>
        /// Overrides the QuestInfo start from SetQuestState. The guide then waits for the mail form
        /// at the mail navigation step.
        /// </summary>
        public override void SetWizardInitialStep()
        {
            Parameters = new WizardPopupParams
                         {
                             Text = string.Empty
                         };
            ExpectedForm = FormType.MailForm;
            Step = WizardStep.SectorNavigationMail;
        }

        #region Steps

        /// <summary>
        /// Maps Step to its setter. None and any step without a case do nothing.
        /// </summary>
        private void ScheduleStep()
        {
            switch (Step)
            {
                case WizardStep.SectorNavigationQuests:
                    SetQuestsStep();
                    break;
                case WizardStep.QuestInfo:
                    SetQuestInfoStep();
                    break;
                case WizardStep.SectorNavigationMail:
                    SetSectorNavigationMailStep();
                    break;
                case WizardStep.ScientificTab:
                    SetMailScientificTabStep();
                    break;
                case WizardStep.FirstReport:
                    SetMailScientificReportsStep();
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

        private void SetSectorNavigationMailStep()
        {
            Parameters = new WizardPopupParams
                         {
                             ShowNavigation = true,
                             NavArrowType = WizardPopupContext.ArrowType.Top,
                             Text = string.Empty
                         };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.SectorNavigationMail);
        }

        private void SetMailScientificReportsStep()
        {
            Parameters = new WizardPopupParams
                         {
                             ShowNavigation = true,
                             NavArrowType = WizardPopupContext.ArrowType.Top,
                             Text = string.Empty
                         };
            // Reaching the report step is what allows the mail form to close without ending the
            // guide, and lets tech info open next.
            ExpectedForm = FormType.TechInfoForm;
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.FirstReport);
        }

        /// <summary>
        /// Uses a left arrow, while the other mail and quest-info steps here point up.
        /// </summary>
        private void SetMailScientificTabStep()
        {
            Parameters = new WizardPopupParams
                         {
                             ShowNavigation = true,
                             NavArrowType = WizardPopupContext.ArrowType.Left,
                             Text = string.Empty
                         };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.ScientificTab);
        }

        /// <summary>
        /// The quests step points right, toward the quests navigation.
        /// </summary>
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

        #endregion
    }
}
