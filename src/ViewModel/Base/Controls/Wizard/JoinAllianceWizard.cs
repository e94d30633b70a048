/*
 * Runs a step-by-step tutorial overlay that leads the player from a quest's info screen, through
 * the sector view, to the embassy form and an alliance selector. Once the quest completes, it
 * shows an alliance info popup instead. Progress is kept in the inherited Step, PrevStep,
 * ExpectedForm and Parameters fields. ScheduleStep maps Step to a SetXxxStep method, which fills
 * Parameters and tells the wizard UI manager which step to draw. Form, sector and global-map
 * events either advance Step or end the run through DisableWizard, which resets all three step
 * fields and raises the finished event. Opening any form other than ExpectedForm ends the wizard,
 * so each step that asks for a form sets ExpectedForm first.
 */
using System;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    public class JoinAllianceWizard : BaseWizardContext
    {
        /// <summary>
        /// Starts by waiting for the quest info form with no step chosen; SetQuestState or
        /// SetWizardInitialStep picks the first step.
        /// </summary>
        public JoinAllianceWizard()
        {
            ExpectedForm = FormType.QuestInfoForm;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        /// <summary>
        /// Stores the quest reference that Refresh checks later. An already completed quest ends
        /// the wizard at once. Otherwise Step becomes QuestInfo without being drawn, so the popup
        /// appears on the next ScheduleStep call.
        /// </summary>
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
        /// A completed quest jumps to the alliance info popup, which also records JoinAllianceInfo
        /// in PrevStep. Otherwise the current step is redrawn, except the assistant-only step,
        /// which is left as it is.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            if (!RefState.IsNull && GetQuestState(user).StateId == QuestStateId.Completed)
            {
                SetWizardStep(WizardStep.JoinAllianceInfo);
            }
            else if (Step != WizardStep.JoinAllianceAssistantOnly)
            {
                ScheduleStep();
            }
        }

        /// <summary>
        /// Only entering sector mode (mode true) matters here. After the alliance info popup
        /// (PrevStep JoinAllianceInfo), the wizard moves on to point at the quests, and
        /// ExpectedForm is then cleared so any form opened from there ends the run. Entering the
        /// sector on any step other than SectorNavigationAlliances ends the wizard.
        /// </summary>
        protected override void RefreshBySectorState(bool mode)
        {
            if (!mode) return;
            if (PrevStep == WizardStep.JoinAllianceInfo)
            {
                SetWizardStep(WizardStep.SectorNavigationQuests);
                ExpectedForm = FormType.None;
            }
            else if (Step != WizardStep.SectorNavigationAlliances)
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

        /// <summary>
        /// Closing a form never trips this check; only opening an unexpected one does. Example:
        /// with ExpectedForm EmbassyForm, opening QuestsForm disables the wizard before the switch
        /// is reached.
        /// </summary>
        protected override void RefreshByFormsState(IFormState state)
        {
            if (state.IsOpened && state.Type != ExpectedForm)
            {
                DisableWizard();
                return;
            }
            switch (state.Type)
            {
                case FormType.QuestsForm:
                    if (state.IsOpened) LastOpenedForm = FormType.QuestsForm;
                    else LastClosedForm = FormType.QuestsForm;
                    break;
                case FormType.QuestInfoForm:
                    if (state.IsOpened)
                        LastOpenedForm = FormType.QuestInfoForm;
                    else
                    {
                        // Closing quest info ends the wizard unless the player is being sent to
                        // the embassy. In that case the popup is hidden, the context is marked
                        // dirty so the step is drawn again, and the close is recorded.
                        if (Step != WizardStep.SectorNavigationAlliances)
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
                case FormType.EmbassyForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.EmbassyForm;
                        // Opening the embassy advances only from the SectorNavigationAlliances
                        // step; opening it on any other step ends the wizard.
                        if (Step == WizardStep.SectorNavigationAlliances)
                        {
                            SetWizardStep(WizardStep.PreJoinAllianceSelector);
                        }
                        else
                        {
                            DisableWizard();
                        }
                    }
                    else LastClosedForm = FormType.EmbassyForm;
                    break;
            }
        }

        public override void RefreshWizard()
        {
            MarkAsDirty();
        }

        /// <summary>
        /// Clears the expected form and both step markers. DisableWizard calls this before raising
        /// the finished event, so a finished run keeps no step.
        /// </summary>
        public sealed override void ResetWizard()
        {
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
            ScheduleStep();
        }

        /// <summary>
        /// Entry point that skips the quest-info part. It expects the embassy form and sets
        /// SectorNavigationAlliances without drawing it, leaving that to the next ScheduleStep
        /// call.
        /// </summary>
        public override void SetWizardInitialStep()
        {
            Parameters = new WizardPopupParams { Text = String.Empty };
            ExpectedForm = FormType.EmbassyForm;
            Step = WizardStep.SectorNavigationAlliances;
        }

        /// <summary>
        /// Steps without a case here, including None, draw nothing and leave Parameters unchanged.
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
                case WizardStep.SectorNavigationAlliances:
                    SetSectorNavigationAlliancesStep();
                    break;
                case WizardStep.JoinAllianceAssistantOnly:
                    SetJoinAllianceAssistantOnlyStep();
                    break;
                case WizardStep.JoinAllianceSelector:
                    SetJoinAllianceSelectorStep();
                    break;
                case WizardStep.PreJoinAllianceSelector:
                    SetPreJoinAllianceSelectorStep();
                    break;
                case WizardStep.AlliancesWrongTab:
                    SetAlliancesWrongTabStep();
                    break;
                case WizardStep.JoinAllianceInfo:
                    SetJoinAllianceInfoStep();
                    break;
                case WizardStep.WrongAlliancesSubtab:
                    SetWrongAlliancesSubtabStep();
                    break;
            }
        }

        private void SetQuestInfoStep()
        {            
            Parameters = new WizardPopupParams { ShowNavigation = true, NavArrowType = WizardPopupContext.ArrowType.Top, Text = String.Empty };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.QuestInfo);
        }

        private void SetSectorNavigationAlliancesStep()
        {            
            Parameters = new WizardPopupParams { ShowNavigation = true, NavArrowType = WizardPopupContext.ArrowType.Top, Text = String.Empty };
            ExpectedForm = FormType.EmbassyForm;
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.SectorNavigationAlliances);
            
        }

        private void SetJoinAllianceSelectorStep()
        {
            Parameters = new WizardPopupParams { Text = String.Empty };
            ExpectedForm = FormType.EmbassyForm;
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.JoinAllianceSelector);
        }

        /// <summary>
        /// Builds a full-shade assistant popup with a next button and localized voiced text. It
        /// reports JoinAllianceSelector to the UI manager, then refreshes the popup so the new
        /// Parameters take effect.
        /// </summary>
        private void SetPreJoinAllianceSelectorStep()
        {            
            Parameters = new WizardPopupParams
            {
                ShowFullShade = true,
                ShowClickableBlocker = true,
                ShowAssistant = true,
                ShowNextButton = true,
                NeedPlaySound = true,
                Text = Localizer.Instance.Localize("controls-wizardPopup-seletAcademy"),
                Track = "sfm_36_seletAcademy_asset",
            };
            ExpectedForm = FormType.EmbassyForm;
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.JoinAllianceSelector);
            AppViewModel.Wizard.RefreshPopup();
        }

        private void SetQuestsStep()
        {            
            Parameters = new WizardPopupParams { ShowNavigation = true, NavArrowType = WizardPopupContext.ArrowType.Right, Text = String.Empty };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);
        }

        /// <summary>
        /// Builds an assistant popup with a close button. ExpectedForm is cleared, so opening any
        /// form while it shows ends the wizard, and Refresh does not redraw this step.
        /// </summary>
        private void SetJoinAllianceAssistantOnlyStep()
        {            
            Parameters = new WizardPopupParams
            {
                ShowFullShade = true,
                ShowClickableBlocker2 = true,
                ShowAssistant = true,
                ShowCloseButton = true,
                NeedPlaySound = true,
                Text = Localizer.Instance.Localize("controls-wizardPopup-joinAllianceAssistantOnly"),
                Track = "sfm_35_joinAllianceAssistantOnly_asset",
            };
            AppViewModel.Wizard.RefreshPopup();
            ExpectedForm = FormType.None;
        }

        private void SetAlliancesWrongTabStep()
        {           
            Parameters = new WizardPopupParams { ShowNavigation = true, NavArrowType = WizardPopupContext.ArrowType.Left, Text = String.Empty };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.AlliancesWrongTab);
        }
        private void SetJoinAllianceInfoStep()
        {            
            Parameters = new WizardPopupParams
            {
                ShowFullShade = true,
                ShowClickableBlocker2 = true,
                ShowAssistant = true,
                ShowCloseButton = true,
                NeedPlaySound = true,
                Text = Localizer.Instance.Localize("controls-wizardPopup-allianceInfo"),
                Track = "sfm_37_allianceInfo_asset",
            };
            ExpectedForm = FormType.None;
            // SetWizardStep has already set Step to JoinAllianceInfo, so this stores
            // JoinAllianceInfo in PrevStep. RefreshBySectorState reads that value to send the
            // player on to the quests instead of ending the wizard.
            PrevStep = Step;
            AppViewModel.Wizard.RefreshPopup();
        }

        private void SetWrongAlliancesSubtabStep()
        {            
            Parameters = new WizardPopupParams { ShowNavigation = true, NavArrowType = WizardPopupContext.ArrowType.Top, Text = String.Empty };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.WrongAlliancesSubtab);
        }
    }
}
