/*
 * Walks the player through map navigation: from quest info, to the position input, to going to a
 * position, and on to the beacons (towers) map. There an info popup is shown and a client-side
 * quest completion is sent. Most steps store a WizardCallback in Parameters that calls
 * SetWizardStep with the next step, so the chain advances when the popup runs that callback.
 * Global-map mode changes can also jump straight to GoToPosition or BeaconsMap. SetWizardStep
 * records the previous step before switching. Leaving the global map, closing quest info too early
 * or opening an unexpected form ends the run through DisableWizard.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    internal class MapNavigationWizardContext : BaseWizardContext
    {
        #region members

        /// <summary>
        /// Set by the assistant-only beacons step. When true, finishing the go-to-position step
        /// ends the wizard instead of continuing to the beacons map. Nothing in this class clears
        /// it.
        /// </summary>
        private bool _wasStartedWithAssistant;

        #endregion members

        #region ctor

        public MapNavigationWizardContext()
        {
            ExpectedForm = FormType.QuestInfoForm;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        #endregion ctor

        #region methods

        #region interface

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Quests.QuestStateChanged);
        }

        /// <summary>
        /// Stores the quest reference. An already completed quest ends the wizard; otherwise Step
        /// becomes QuestInfo and is drawn on the next Refresh.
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

        /// <summary>
        /// Quest state is not checked here; every refresh simply redraws the current step.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            ScheduleStep();
        }

        public override void RefreshWizard()
        {
            MarkAsDirty();
        }

        protected override void RefreshByFormsState(IFormState state)
        {
            if (state.IsOpened && state.Type != ExpectedForm)
            {
                DisableWizard();
                return;
            }
            switch (state.Type)
            {
                case FormType.QuestInfoForm:
                    if (state.IsOpened)
                        LastOpenedForm = FormType.QuestInfoForm;
                    else
                    {
                        // Closing quest info is allowed only once the position input step is
                        // active; on any other step it ends the wizard.
                        if (Step != WizardStep.OpenPositionInput)
                        {
                            DisableWizard();
                            return;
                        }
                        LastClosedForm = FormType.QuestInfoForm;
                    }
                    break;
            }
        }

        /// <summary>
        /// Entering sector mode ends the wizard only while it is still at the quest info step.
        /// </summary>
        protected override void RefreshBySectorState(bool mode)
        {
            if (mode)
            {
                if (Step == WizardStep.QuestInfo) DisableWizard();
            }
        }

        protected override void RefreshByGlobalMapState(bool mode)
        {
            if (mode)
            {
                // Entering the global map picks GoToPosition when the map mode equals the default
                // value of GlobalMapStates, and BeaconsMap for any other mode. Leaving the global
                // map ends the wizard.
                SetWizardStep(AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.Value == default(GlobalMapContext.GlobalMapStates)
                    ? WizardStep.GoToPosition
                    : WizardStep.BeaconsMap);
            }
            else DisableWizard();
        }

        private void DisableWizard()
        {
            ExpectedForm = FormType.None;
            RaiseOnFinished();
        }

        public override void SetWizardStep(WizardStep step)
        {
            PrevStep = Step;
            Step = step;
            ScheduleStep();
        }

        /// <summary>
        /// Leaves Step unchanged and only clears the popup text and ExpectedForm, so any form
        /// opened afterwards ends the wizard.
        /// </summary>
        public override void SetWizardInitialStep()
        {
            Parameters = new WizardPopupParams { Text = string.Empty };
            ExpectedForm = FormType.None;
        }

        #endregion interface

        private void ScheduleStep()
        {
            switch (Step)
            {
                case WizardStep.QuestInfo:
                    SetQuestInfoStep();
                    break;
                case WizardStep.OpenPositionInput:
                    SetOpenPositionInputStep();
                    break;
                case WizardStep.GoToPosition:
                    SetGoToPositionStep();
                    break;
                case WizardStep.OpenBeaconsMap:
                    SetOpenBeaconsMapStep();
                    break;
                case WizardStep.BeaconsMap:
                    SetBeaconsMapStep();
                    break;
                case WizardStep.BeaconsMapAssistantOnly:
                    SetBeaconsMapAssistantOnlyStep();
                    break;
            }
        }

        private void SetQuestInfoStep()
        {            
            Parameters = new WizardPopupParams
            {
                WizardCallback = () => SetWizardStep(WizardStep.OpenPositionInput),
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
            };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.QuestInfo);
        }

        private void SetOpenPositionInputStep()
        {
            Parameters = new WizardPopupParams
            {
                WizardCallback = () => SetWizardStep(WizardStep.GoToPosition),
                EnableSelectionArea = true,
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Bottom,
            };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.OpenPositionInput);
        }

        /// <summary>
        /// The callback reads the map mode when it runs, not when the step is set. If the map is
        /// already in Towers mode it goes straight to BeaconsMap; in any other mode it first
        /// prompts the player to open that map.
        /// </summary>
        private void SetGoToPositionStep()
        {
            Parameters = new WizardPopupParams
            {
                WizardCallback = () =>
                {
                    if (_wasStartedWithAssistant)
                    {
                        DisableWizard();
                    }
                    else
                    {
                        SetWizardStep(AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.Value == 
                            GlobalMapContext.GlobalMapStates.Towers
                        ? WizardStep.BeaconsMap
                        : WizardStep.OpenBeaconsMap);
                    }
                },
                EnableSelectionArea = true,
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
            };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.GoToPosition);
        }

        private void SetOpenBeaconsMapStep()
        {            
            Parameters = new WizardPopupParams
            {
                WizardCallback = () => SetWizardStep(WizardStep.BeaconsMap),
                EnableSelectionArea = true,
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
            };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.OpenBeaconsMap);
        }

        /// <summary>
        /// Opens the popup directly with a close button and sends the OpenTowersMap completion. The
        /// command runs each time this step is drawn, including on every Refresh while the step is
        /// active.
        /// </summary>
        private void SetBeaconsMapStep()
        {            
            Parameters = new WizardPopupParams
            {
                ShowFullShade = true,
                ShowAssistant = true,
                ShowCloseButton = true,
                Text = Localizer.Instance.Localize("controls-mapNavigationWizard-infoAboutBeaconsMap"),
            };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.BeaconsMap);
            AppViewModel.Wizard.OpenPopup(false);

            new TryCompleteQuestCmd(QuestCompletionByClientCode.OpenTowersMap, 0).Execute();
        }

        /// <summary>
        /// Same as the beacons step but with a next button instead of a close button. It also marks
        /// the run as started with the assistant, so a later GoToPosition step ends the wizard.
        /// </summary>
        private void SetBeaconsMapAssistantOnlyStep()
        {
            _wasStartedWithAssistant = true;

            Parameters = new WizardPopupParams
            {
                ShowFullShade = true,
                ShowAssistant = true,
                ShowNextButton = true,
                Text = Localizer.Instance.Localize("controls-mapNavigationWizard-defaultInfoAboutBeaconsMap"),
            };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.BeaconsMapAssistantOnly);
            AppViewModel.Wizard.OpenPopup(false);

            new TryCompleteQuestCmd(QuestCompletionByClientCode.OpenTowersMap, 0).Execute();
        }

        #endregion methods
    }
}
