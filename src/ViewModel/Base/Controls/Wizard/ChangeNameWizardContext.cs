/*
 * Drives a tutorial that leads the user from a quest's info form, through the avatar in the
 * sector, into the user info form and then the change-name form, and ends at the quests pointer
 * once the quest is completed. SetQuestState binds the quest and either finishes at once, when the
 * quest is already completed, or starts at the quest info step. Form, sector and global-map events
 * move the wizard forward or end it. Each step stored in Step is shown by ScheduleStep, which
 * fills Parameters and tells the wizard UI manager which step to display. ExpectedForm names the
 * only form that may open next without ending the wizard.
 */
using System;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    public class ChangeNameWizardContext : BaseWizardContext
    {
        public ChangeNameWizardContext()
        {
            ResetWizard ();
        }
        public override void SetQuestState(UserReadContext user, UserRef<QuestState> state)
        {
            // RefState must be stored before GetQuestState(user) reads the quest, so the
            // completion check sees the quest just bound.
            RefState = state;
            // A quest that is already completed ends the wizard at once through DisableWizard,
            // which resets the steps and raises the finished event.
            if (GetQuestState(user).StateId == QuestStateId.Completed)
            {
                DisableWizard();
                return;
            }
            
            // Only the step is set here; nothing is displayed until a later Refresh or
            // SetWizardStep runs ScheduleStep.
            Step = WizardStep.QuestInfo;
        }
        protected override void Subscribe(UserReadContext user)
        {
            // Quest state changes are what drive Refresh, so completing the quest can move the
            // wizard on.
            Subscriber.Enable (user.Quests.QuestStateChanged);
        }
        protected override void Refresh(UserReadContext user)
        {
            // The IsNull check keeps a wizard with no bound quest from reading quest state; in
            // that case the current step is simply shown again.
            if (!RefState.IsNull && GetQuestState(user).StateId == QuestStateId.Completed)
            {
                Step = WizardStep.SectorNavigationQuests; 
                // On completion the open forms are closed and the step switches to the quests
                // pointer.
                AppViewModel.Forms.Close();
            }
            else ScheduleStep ();
        }
        /// <summary>
        /// Sealed because the constructor calls it. It returns to the state before any quest is
        /// bound, with the quest info form as the only form allowed to open.
        /// </summary>
        public sealed override void ResetWizard()
        {
            ExpectedForm = FormType.QuestInfoForm;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }
        protected override void RefreshBySectorState(bool mode)
        {
            // Entering the sector (mode true) shows the quests pointer again if that is the
            // current step, and ends the wizard at any step other than the two sector navigation
            // steps. Leaving the sector (mode false) changes nothing.
            if (mode && Step == WizardStep.SectorNavigationQuests) SetWizardStep(Step);
            else if (mode && (Step != WizardStep.SectorNavigationQuests && Step != WizardStep.SectorNavigationAvatar)) 
                DisableWizard();
        }
        protected override void RefreshByGlobalMapState(bool mode)
        {
            // Opening the global map ends the wizard at any step.
            if (mode) DisableWizard();
        }
        protected override void RefreshByFormsState(IFormState state)
        {
            // Any form that opens and is not ExpectedForm ends the wizard, while closings always
            // reach the switch below.
            if (state.IsOpened && state.Type != ExpectedForm) 
            {
                DisableWizard();
                return;
            }
            switch(state.Type)
            {
                case FormType.CurrentUserInfoForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.CurrentUserInfoForm;
                        // The RefState overload of GetQuestState is used because no user context
                        // is passed in. An already completed quest leaves the form open without
                        // starting the user info step.
                        if (GetQuestState(RefState).StateId != QuestStateId.Completed)
                        {
                            // The current popup is closed before the next step shows its own.
                            AppViewModel.Wizard.ClosePopup();
                            SetWizardStep(WizardStep.UserInfo);
                        }
                    }
                    else 
                    {
                        LastClosedForm = FormType.CurrentUserInfoForm;
                        // Closing the user info form while only the assistant is shown finishes
                        // the wizard.
                        if (Step == WizardStep.PersonalSettingsAssistantOnly) DisableWizard();
                    }
                    break;
                case FormType.ChangeNameForm:
                    if (state.IsOpened) 
                    {
                        AppViewModel.Wizard.ClosePopup();
                        LastOpenedForm = FormType.ChangeNameForm;
                        // After the change-name form, the user info form becomes the next form
                        // allowed to open.
                        ExpectedForm = FormType.CurrentUserInfoForm;
                        SetWizardStep(WizardStep.ChangeNameInput);
                    }
                    else LastClosedForm = FormType.ChangeNameForm;
                    break;
                case FormType.QuestsForm:
                    if (state.IsOpened) LastOpenedForm = FormType.QuestsForm;
                    else LastClosedForm = FormType.QuestsForm;
                    break;
                case FormType.QuestInfoForm:
                    if (state.IsOpened) LastOpenedForm = FormType.QuestInfoForm;
                    else 
                    {
                        // Closing quest info lets the wizard continue only at the avatar step set
                        // by SetWizardInitialStep; at any other step, closing it ends the wizard.
                        if (Step != WizardStep.SectorNavigationAvatar)
                        {
                            DisableWizard();
                            return;
                        }
                        AppViewModel.Wizard.ClosePopup();
                        // The context is marked dirty here rather than showing the avatar step
                        // directly.
                        MarkAsDirty();
                        LastClosedForm = FormType.QuestInfoForm;
                    }
                    break;
            }
        }
        private void DisableWizard()
        {
            // The reset runs before the finished event, so anything handling that event finds the
            // wizard already idle.
            ResetWizard();
            RaiseOnFinished();
        }
        public override void SetWizardStep(WizardStep step)
        {
            Step = step;
            // Step must be set first because ScheduleStep shows whatever Step holds.
            ScheduleStep ();
        }
        public override void SetWizardInitialStep()
        {
            // Starts the wizard by clearing the popup text and waiting at the avatar step for the
            // user info form to open; nothing is displayed here.
            Parameters = new WizardPopupParams {Text = string.Empty};
            ExpectedForm = FormType.CurrentUserInfoForm;
            Step = WizardStep.SectorNavigationAvatar;
        }
        private void ScheduleStep()
        {
            // Steps not listed here, such as None, show nothing.
            switch (Step)
            {
                case WizardStep.SectorNavigationQuests:
                    SetQuestsStep();
                    break;
                case WizardStep.QuestInfo:
                    SetQuestInfoStep(); 
                    break;
                case WizardStep.SectorNavigationAvatar: 
                    SetSectorNavigationAvatarStep();
                    break;
                case WizardStep.UserInfo: 
                    SetUserInfoFormStep();
                    break;
                case WizardStep.ChangeNameInput: 
                    SetChangeNameFormStep();
                    break;
                case WizardStep.PersonalSettingsAssistantOnly:
                    SetPersonalSettingsAssistantOnlyStep();
                    break;
            }  
        }
        private void SetQuestInfoStep()
        {
            Parameters = new WizardPopupParams {
                ShowNavigation = true, 
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty
            };
            // Shows only an upward navigation arrow, with no text, assistant or buttons.
            AppViewModel.Wizard.UImanager.SetStep (WizardStep.QuestInfo);
        }
        private void SetSectorNavigationAvatarStep()
        {
            ExpectedForm = FormType.CurrentUserInfoForm;
            Parameters = new WizardPopupParams {
                ShowNavigation = true, 
                NavArrowType = WizardPopupContext.ArrowType.Right,
                Text = string.Empty
            };
            AppViewModel.Wizard.UImanager.SetStep (WizardStep.SectorNavigationAvatar);
        }
        private void SetUserInfoFormStep()
        {
            // From the user info step, the change-name form becomes the next allowed form.
            ExpectedForm = FormType.ChangeNameForm;
            Parameters = new WizardPopupParams {
                ShowClickableBlocker = true,
                ShowFullShade = true,
                ShowNavigation = true, 
                ShowAssistant = true,
                ShowNextButton = true, 
                NavArrowType = WizardPopupContext.ArrowType.Top,
                NeedPlaySound = true,
                Text = Localizer.Instance.Localize("controls-wizardPopup-userInfo"),
                Track = "sfm_15_userInfo_asset"
            };
            // The UI manager is given ChangeNameButton rather than UserInfo, the step this method
            // handles.
            AppViewModel.Wizard.UImanager.SetStep (WizardStep.ChangeNameButton);
        }
        private void SetChangeNameFormStep()
        {
            Parameters = new WizardPopupParams {
                ShowClickableBlocker = true,
                ShowFullShade = true,
                ShowNavigation = true, 
                ShowAssistant = true,
                ShowNextButton = true,
                NeedPlaySound = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = Localizer.Instance.Localize("controls-wizardPopup-changeNameForm"),
                Track = "sfm_17_changeNameForm_asset"
            };
            // The localized text and the track set in Parameters go with the ChangeNameInput UI
            // step.
            AppViewModel.Wizard.UImanager.SetStep (WizardStep.ChangeNameInput);
        }
        private void SetQuestsStep()
        {        
            Parameters = new WizardPopupParams {
                ShowNavigation = true, 
                ShowNextButton = true, 
                NavArrowType = WizardPopupContext.ArrowType.Right,
                Text = string.Empty
            };
            // Shows a Next button with an arrow pointing right.
            AppViewModel.Wizard.UImanager.SetStep (WizardStep.SectorNavigationQuests);
        }
        private void SetPersonalSettingsAssistantOnlyStep()
        {
            Parameters = new WizardPopupParams {
                ShowClickableBlocker2 = true,
                ShowFullShade = true,
                ShowAssistant = true,
                ShowCloseButton = true,
                NeedPlaySound = true,
                Text = Localizer.Instance.Localize("controls-wizardPopup-userInfoAssistantOnly"),
                Track = "sfm_16_userInfoAssistantOnly_asset"
            };
            // Unlike the other steps, this one sets no UI manager step and only refreshes the
            // popup with the new Parameters.
            AppViewModel.Wizard.RefreshPopup();
        }
    }
}
