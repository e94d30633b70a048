/*
 * Guides the player from a quest to a reinforcement military report in the mail and, after the
 * quest is completed, back to the sector's quests. SetQuestState ends the wizard when there is no
 * such report or the quest is done. Refresh records whether the quest is completed, which
 * RefreshBySectorState later uses. The form handlers move the flow from quest info to mail and
 * then to the first report and its battle result. ExpectedForm is switched along this path so that
 * each next form can open without tripping the guard that ends the wizard.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.MailForm;
using Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;
using Assets.ViewModel.Base.Popups;
using System.Linq;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    public class ReinforcementsWizardContext : BaseWizardContext
    {
        private bool _questCompleted;
        public ReinforcementsWizardContext()
        {
        }

        #region implemented abstract members of BaseModelDrivenViewModel
        public override void SetQuestState(UserReadContext user, UserRef<QuestState> state)
        {
            RefState = state;
           
            // With no reinforcement report to show, the wizard ends just as it does for a
            // completed quest.
            var militaryReports = MailHelper.GetMilitaryReports(user, MailHelper.MilitaryReportsTypes.Reinforcement);
            var hasMilitaryReports = militaryReports.Any();

            if (!hasMilitaryReports || GetQuestState(user).StateId == QuestStateId.Completed)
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
            // A null quest reference counts as not completed.
            _questCompleted = !RefState.IsNull && GetQuestState(user).StateId == QuestStateId.Completed;

            if (_questCompleted)
            {
                // On completion nothing is scheduled here; the quests arrow is shown when the
                // sector view next becomes active.
                return;
            }
            ScheduleStep();
        }
        protected override void RefreshBySectorState(bool mode)
        {
            // Reacts only when entering the sector while the wizard is enabled.
            if (!mode || !Enabled)
            {
                return;
            }

            if (_questCompleted)
            {
                SetWizardStep(WizardStep.SectorNavigationQuests);
                // With ExpectedForm None, the next opened form with a type other than None ends
                // the wizard.
                ExpectedForm = FormType.None;
            }
            // Outside completion, entering the sector keeps the wizard only at the mail navigation
            // step.
            if (!_questCompleted && Step != WizardStep.SectorNavigationMail)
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
        protected override void RefreshByFormsState(IFormState state)
        {
            // Any form other than ExpectedForm that opens ends the wizard; the mail form therefore
            // needs ExpectedForm set to MailForm, as SetWizardInitialStep does.
            if (state.IsOpened && state.Type != ExpectedForm)
            {
                DisableWizard();
                return;
            }

            switch (state.Type)
            {
                case FormType.QuestInfoForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.QuestInfoForm;
                    }
                    else
                    {
                        // Closing quest info continues only at the mail navigation step: the popup
                        // is closed and a refresh is requested.
                        if (Step != WizardStep.SectorNavigationMail)
                        {
                            DisableWizard();
                            return;
                        }
                        AppViewModel.Wizard.ClosePopup();
                        RefreshWizard();
                        LastClosedForm = FormType.QuestInfoForm;
                    }
                    break;
                case FormType.QuestsForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.QuestsForm;
                    }
                    else
                    {
                        LastClosedForm = FormType.QuestsForm;
                    }
                    break;

                case FormType.MailForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.MailForm;
                        // Moving to the first report only happens when quest info was the last
                        // form closed, so opening mail by another route changes nothing.
                        if (LastClosedForm == FormType.QuestInfoForm)
                        {
                            AppViewModel.Wizard.ClosePopup();
                            SetWizardStep(WizardStep.FirstReport);
                            // The first report's battle result form becomes the next allowed form.
                            ExpectedForm = FormType.BattleResultForm;
                        }
                    }
                    break;
                case FormType.BattleResultForm:
                    if (state.IsOpened)
                    {
                        AppViewModel.Wizard.ClosePopup();
                        // While the battle result is open, MailForm becomes expected again so
                        // returning to the mail does not end the wizard.
                        ExpectedForm = FormType.MailForm;
                    }
                    else
                    {
                        LastClosedForm = FormType.BattleResultForm;
                    }
                    break;
            }
        }

        public override void RefreshWizard()
        {
            MarkAsDirty();
        }
        #endregion
        private void DisableWizard()
        {
            // Restores QuestInfoForm as the expected form before raising the finished event.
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
            Parameters = new WizardPopupParams();
            ExpectedForm = FormType.MailForm;
            // Points at the mail entry in the sector; the step is only shown once ScheduleStep
            // runs.
            Step = WizardStep.SectorNavigationMail;
        }

        private void ScheduleStep()
        {
            // Steps not listed, including None, leave the popup unchanged; MilitaryTab is only
            // reached through SetWizardStep.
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
                case WizardStep.FirstReport:
                    SetFirstReportStep();
                    break;
                case WizardStep.MilitaryTab:
                    SetMilitaryTabStep();
                    break;
            }
        }

        private void SetMilitaryTabStep()
        {
            Parameters = new WizardPopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Right,
            };

            AppViewModel.Wizard.UImanager.SetStep(WizardStep.MilitaryTab);
        }

        private void SetQuestInfoStep()
        {
            Parameters = new WizardPopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
            };

            AppViewModel.Wizard.UImanager.SetStep(WizardStep.QuestInfo);
        }

        private void SetSectorNavigationMailStep()
        {
            Parameters = new WizardPopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
            };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.SectorNavigationMail);
        }

        private void SetFirstReportStep()
        {
            Parameters = new WizardPopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
            };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.FirstReport);
        }

        private void SetQuestsStep()
        {
            Parameters = new WizardPopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Right,
            };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);
        }
    }
}
