/*
 * Runs a step-by-step guide for a black-market quest. SetQuestState starts it on the quest-info
 * step, unless the quest is already completed, and SetWizardInitialStep arms it to wait for the
 * black-market form. Form, sector and global-map notifications arrive through the RefreshBy
 * overrides, which move Step on, record the last opened or closed form, or end the guide through
 * DisableWizard. Each step change goes through ScheduleStep, which fills Parameters and either
 * passes the step to the wizard UI manager or refreshes the popup. Refresh reacts to the quest
 * state changes enabled in Subscribe and points to the quests button once the quest is completed.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    public class BlackMarketWizardContext : BaseWizardContext
    {
        /// <summary>
        /// The guide starts out waiting for the quest-info form and has no step until SetQuestState
        /// or SetWizardInitialStep sets one.
        /// </summary>
        public BlackMarketWizardContext()
        {
            ExpectedForm = FormType.QuestInfoForm;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        /// <summary>
        /// RefState is stored before the quest is checked. A quest that is already completed ends
        /// the guide at once and leaves Step unchanged; otherwise the guide opens on the quest-info
        /// step.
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

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Quests.QuestStateChanged);
        }

        /// <summary>
        /// ExpectedForm goes back to the quest-info form, so a later run of this context again
        /// accepts only that form first.
        /// </summary>
        private void DisableWizard()
        {
            ExpectedForm = FormType.QuestInfoForm;
            RaiseOnFinished();
        }

        /// <summary>
        /// Completion takes priority: Step switches to quests navigation without being scheduled
        /// here, and it is shown later when RefreshBySectorState calls SetWizardStep. While the
        /// black-market form step is active, nothing is rescheduled, so its parameters are not
        /// rebuilt and the popup is not refreshed on every quest change.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            // The IsNull check keeps GetQuestState from running before SetQuestState has stored a
            // reference.
            if (!RefState.IsNull && GetQuestState(user).StateId == QuestStateId.Completed)
            {
                Step = WizardStep.SectorNavigationQuests;
                return;
            }
            if (Step == WizardStep.BlackMarketForm)
                return;

            ScheduleStep();
        }

        /// <summary>
        /// Only a true mode is handled. The quests-navigation step is applied again, the
        /// black-market navigation step is left as it is, and any other step ends the guide.
        /// </summary>
        protected override void RefreshBySectorState(bool mode)
        {
            if (mode)
            {
                if (Step == WizardStep.SectorNavigationQuests)
                    SetWizardStep(Step);
                else if (Step != WizardStep.SectorNavigationBlackMarket)
                    DisableWizard();
            }
        }

        /// <summary>
        /// Any opened form that differs from ExpectedForm ends the guide, while closing a form is
        /// never rejected here. For example, after SetWizardInitialStep ExpectedForm is
        /// BlackMarketForm, so opening the quests form finishes the guide.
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
                case FormType.BlackMarketForm:
                    if (state.IsOpened)
                    {
                        SetWizardStep(WizardStep.BlackMarketForm);
                        LastOpenedForm = FormType.BlackMarketForm;
                    }
                    else
                        LastClosedForm = FormType.BlackMarketForm;
                    break;
                case FormType.QuestsForm:
                    if (state.IsOpened)
                        LastOpenedForm = FormType.QuestsForm;
                    else
                        LastClosedForm = FormType.QuestsForm;
                    break;
                case FormType.QuestInfoForm:
                    if (state.IsOpened)
                        LastOpenedForm = FormType.QuestInfoForm;
                    else
                    {
                        // Closing quest info continues the guide only after SetWizardInitialStep
                        // has moved it to the black-market navigation step. In that case the popup
                        // is closed and the context is marked dirty for a later refresh.
                        if (Step != WizardStep.SectorNavigationBlackMarket)
                        {
                            DisableWizard();
                            break;
                        }
                        AppViewModel.Wizard.ClosePopup();
                        MarkAsDirty();
                        LastClosedForm = FormType.QuestInfoForm;
                    }
                    break;
            }
        }

        protected override void RefreshByGlobalMapState(bool mode)
        {
            if (mode)
                DisableWizard();
        }

        public override void SetWizardStep(WizardStep step)
        {
            Step = step;
            ScheduleStep();
        }

        /// <summary>
        /// Step is set without being scheduled, so nothing is shown until a refresh or
        /// SetWizardStep runs ScheduleStep. From this point only the black-market form may open.
        /// </summary>
        public override void SetWizardInitialStep()
        {
            Parameters = new WizardPopupParams {Text = string.Empty};
            ExpectedForm = FormType.BlackMarketForm;
            Step = WizardStep.SectorNavigationBlackMarket;
        } 

        /// <summary>
        /// Steps without a case, including None, change nothing.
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
                case WizardStep.SectorNavigationBlackMarket:
                    SetSectorNavigationBlackMarketStep();
                    break;
                case WizardStep.BlackMarketForm:
                    SetBlackMarketFormStep();
                    break;
            }
        }

        private void SetQuestInfoStep()
        {
            Parameters = new WizardPopupParams {ShowNavigation = true, NavArrowType = WizardPopupContext.ArrowType.Top, Text = string.Empty};
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.QuestInfo);
        }

        private void SetSectorNavigationBlackMarketStep()
        {
            Parameters = new WizardPopupParams {ShowNavigation = true, NavArrowType = WizardPopupContext.ArrowType.Top, Text = string.Empty};
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.SectorNavigationBlackMarket);
        }

        /// <summary>
        /// This is the one step that shows the assistant, full shade, close button, localized text
        /// and a sound track. It refreshes the popup directly instead of passing the step to the UI
        /// manager.
        /// </summary>
        private void SetBlackMarketFormStep()
        {
            Parameters = new WizardPopupParams
            {
                ShowClickableBlocker2 = true,
                ShowFullShade = true,
                ShowAssistant = true,
                ShowCloseButton = true,
                NeedPlaySound = true,
                Text = Localizer.Instance.Localize("controls-wizardPopup-blackMarketInfo"),
                Track = "sfm_10_blackMarketInfo_asset"
            };
            AppViewModel.Wizard.RefreshPopup();
        }

        private void SetQuestsStep()
        {
            Parameters = new WizardPopupParams {ShowNavigation = true, NavArrowType = WizardPopupContext.ArrowType.Right, Text = string.Empty};
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);
        }
    }
}
