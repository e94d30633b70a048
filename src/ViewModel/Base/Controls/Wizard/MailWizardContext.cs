/*
 * Guides the player from a quest's info screen, through the sector view, to the mail form and its
 * mail tab, then points back at the quests once the quest completes. As in the other wizard
 * contexts, Step selects which SetXxxStep method ScheduleStep runs; each one fills Parameters and
 * informs the wizard UI manager. Form, sector and global-map events advance Step or finish the
 * run. Opening the mail dialog, black list or friends forms is tolerated alongside ExpectedForm.
 * DisableWizard here only restores ExpectedForm to QuestInfoForm and raises the finished event;
 * Step and PrevStep keep their values.
 */
using System;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    public class MailWizardContext : BaseWizardContext
    {
        public MailWizardContext()
        {
            ExpectedForm = FormType.QuestInfoForm;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        public override void SetQuestState(UserReadContext user, UserRef<QuestState> state)
        {
            RefState = state;
            if (GetQuestState(user).StateId == QuestStateId.Completed)
            {
                DisableWizard();
            }
            else
            {
                Step = WizardStep.QuestInfo;
            }
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Quests.QuestStateChanged);
        }

        /// <summary>
        /// On completion the step becomes SectorNavigationQuests and the popup closes without the
        /// new step being drawn. The arrow toward the quests is drawn later, when
        /// RefreshBySectorState sees the sector.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            if (!RefState.IsNull && GetQuestState(user).StateId == QuestStateId.Completed)
            {
                Step = WizardStep.SectorNavigationQuests;
                AppViewModel.Wizard.ClosePopup();
            }
            else
            {
                ScheduleStep();
            }
        }

        /// <summary>
        /// Does nothing when leaving sector mode or when the context is not Enabled. On
        /// SectorNavigationQuests the step is redrawn and ExpectedForm cleared. Any step other than
        /// the two sector-navigation ones ends the wizard.
        /// </summary>
        protected override void RefreshBySectorState(bool mode)
        {
            if (!mode || !Enabled)
            {
                return;
            }
            if (Step == WizardStep.SectorNavigationQuests)
            {
                SetWizardStep(Step);
                ExpectedForm = FormType.None;
            }
            if (Step != WizardStep.SectorNavigationQuests && Step != WizardStep.SectorNavigationMail)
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
            // The mail sub-form types listed here pass this guard even when unexpected, so the
            // player can move between them without ending the wizard.
            if (state.IsOpened && state.Type != ExpectedForm && 
                state.Type != FormType.MailDialogForm &&
                state.Type != FormType.MailBlackListForm &&
                state.Type != FormType.MailFriendsForm)
            {
                DisableWizard();
                return;
            }
            switch (state.Type)
            {
                case FormType.MailForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.MailForm;
                        // LastClosedForm is QuestInfoForm only when quest info was closed during
                        // the SectorNavigationMail step, so only that path switches to the mail
                        // tab. Example: SetWizardInitialStep sets ExpectedForm MailForm and step
                        // SectorNavigationMail. Closing quest info records QuestInfoForm, then
                        // opening MailForm passes the guard and reaches MailTab.
                        if (LastClosedForm == FormType.QuestInfoForm)
                        {
                            AppViewModel.Wizard.ClosePopup();
                            SetWizardStep(WizardStep.MailTab);
                        }
                    }
                    else
                    {
                        LastClosedForm = FormType.MailForm;
                        // Closing the mail form ends the wizard only while the quest is still
                        // incomplete; after completion the quests step stays active.
                        if (GetQuestState(RefState).StateId != QuestStateId.Completed)
                        {
                            DisableWizard();
                        }
                    }
                    break;
                case FormType.QuestsForm:
                    if (state.IsOpened) LastOpenedForm = FormType.QuestsForm;
                    else LastClosedForm = FormType.QuestsForm;
                    break;
                case FormType.QuestInfoForm:
                    if (state.IsOpened)
                        LastOpenedForm = FormType.QuestInfoForm;
                    else
                    {
                        // Closing quest info is tolerated only on the way to the mail form. The
                        // recorded close is what the MailForm case checks next.
                        if (Step != WizardStep.SectorNavigationMail)
                        {
                            DisableWizard();
                        }
                        else
                        {
                            AppViewModel.Wizard.ClosePopup();
                            RefreshWizard();
                            LastClosedForm = FormType.QuestInfoForm;
                        }
                    }
                    break;
            }
        }

        public override void RefreshWizard()
        {
            MarkAsDirty();
        }

        private void DisableWizard()
        {
            ExpectedForm = FormType.QuestInfoForm;
            RaiseOnFinished();
        }

        public override void SetWizardStep(WizardStep step)
        {
            Step = step;
            ScheduleStep();
        }

        /// <summary>
        /// Entry point that expects the mail form and sets SectorNavigationMail without drawing it.
        /// </summary>
        public override void SetWizardInitialStep()
        {
            Parameters = new WizardPopupParams { Text = String.Empty };
            ExpectedForm = FormType.MailForm;
            Step = WizardStep.SectorNavigationMail;
        }

        /// <summary>
        /// Only these four steps draw anything; any other value, including None, leaves the popup
        /// unchanged.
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
                case WizardStep.MailTab:
                    SetMailFormStep();
                    break;
            }
        }

        private void SetQuestInfoStep()
        {            
            Parameters = new WizardPopupParams { ShowNavigation = true, NavArrowType = WizardPopupContext.ArrowType.Top, Text = String.Empty };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.QuestInfo);
        }

        private void SetSectorNavigationMailStep()
        {           
            Parameters = new WizardPopupParams { ShowNavigation = true, NavArrowType = WizardPopupContext.ArrowType.Top, Text = String.Empty };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.SectorNavigationMail);
        }

        private void SetMailFormStep()
        {            
            Parameters = new WizardPopupParams { ShowNavigation = true, NavArrowType = WizardPopupContext.ArrowType.Right, Text = String.Empty };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.MailTab);
        }

        private void SetQuestsStep()
        {
            Parameters = new WizardPopupParams { ShowNavigation = true, NavArrowType = WizardPopupContext.ArrowType.Right, Text = String.Empty };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);
        }
    }
}
