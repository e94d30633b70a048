/*
 * Runs a step-by-step tutorial guide for one technology-research quest. It reacts to forms opening
 * and closing, to sector and global map mode changes and to technology changes. SetQuestState
 * takes the target technology from the quest's first completion condition, records its tree
 * position and starts at QuestInfo, or ends the wizard when research is already running or the
 * quest is completed. RefreshByFormsState moves Step and ExpectedForm forward as forms open and
 * close, and opening any form other than ExpectedForm ends the wizard. ScheduleStep maps the
 * current Step to a private setter that builds the popup Parameters and tells the wizard UI
 * manager which step to show.
 */
using System;
using System.Linq;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.TechInfo;
using Assets.ViewModel.Base.Popups;
using Assets.Model.Base;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    public class ScientificWizardContext : BaseWizardContext
    {

        #region Fields

        /// <summary>
        /// Context state of the last opened TechInfoForm, cast from the form's current context
        /// state. If the cast fails it is null, and the step is left unchanged.
        /// </summary>
        private TechInfoContext.State _formState;
        /// <summary>
        /// Set true for quest prototype 200108 and false for 200117; any other prototype keeps the
        /// previous value. In the sector and tech tree steps it switches on the blocker, full
        /// shade, assistant and sound together.
        /// </summary>
        private bool _firstWizardTechQuest;

        #endregion

        #region Properties
        /// <summary>
        /// Tree column and row of the target technology, copied from the matching
        /// TechnologyTreeData node. When no node matches, the previous values are kept.
        /// </summary>
        public int TechIndexX { get; private set; }

        public int TechIndexY { get; private set; }

        #endregion

        #region Public functions
        /// <summary>
        /// Starts with Step None and no forms recorded. ResetWizard is sealed, so this constructor
        /// call cannot reach an override in a further subclass.
        /// </summary>
        public ScientificWizardContext()
        {
            ResetWizard();
        }

        public override void SetQuestState(Assets.Model.Base.Gameplay.UserReadContext user,
            Model.Base.Gameplay.UserRef<QuestState> questState)
        {
            // RefState is stored before the early exits, so GetQuestState(RefState) in later form
            // checks reads this quest.
            RefState = questState;

            // Any technology already in progress ends the wizard before the quest state is read.
            if (user.Technologies.CheckTechnologyInProgress())
            {
                DisableWizard();
                return;
            }

            var state = GetQuestState(user);
            if (state.StateId == QuestStateId.Completed)
            {
                DisableWizard();
                return;
            }

            // The target is the SotId of the first completion's ByTechnology; an empty Completions
            // list would throw here.
            TypeId = state.Completions[0].ByTechnology.SotId;
            var techNode = StaticData.Current.TechnologyTreeData.FirstOrDefault(t => t.TypeId == TypeId);
            if (techNode != null)
            {
                TechIndexX = techNode.X;
                TechIndexY = techNode.Y;
            }
            if (state.PrototypeId == 200108)
            {
                _firstWizardTechQuest = true;
                ScrollIndex = 4;
            }
            if (state.PrototypeId == 200117)
            {
                _firstWizardTechQuest = false;
                ScrollIndex = 5;
            }

            // Only Step is set here; the popup for it is built when ScheduleStep runs, as Refresh
            // does.
            Step = WizardStep.QuestInfo;
        }

        protected override void Subscribe(Assets.Model.Base.Gameplay.UserReadContext user)
        {
            // Refresh below reschedules the current step whenever the user's technologies change.
            Subscriber.Enable<SceneObject>(user.Technologies.OnChanged);
        }

        protected override void Refresh(Assets.Model.Base.Gameplay.UserReadContext user)
        {
            ScheduleStep();
        }

        /// <summary>
        /// ResetWizard leaves ExpectedForm alone, so it is set here to QuestInfoForm before the
        /// finished event is raised.
        /// </summary>
        private void DisableWizard()
        {
            ResetWizard();
            ExpectedForm = FormType.QuestInfoForm;
            RaiseOnFinished();
        }

        /// <summary>
        /// Clears the step and form history, but leaves ExpectedForm, Parameters, the tech indexes
        /// and _firstWizardTechQuest as they are.
        /// </summary>
        public sealed override void ResetWizard()
        {
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
            LastOpenedForm = FormType.None;
            LastClosedForm = FormType.None;
        }

        public override void RefreshWizard()
        {
            MarkAsDirty();
        }

        protected override void RefreshByFormsState(IFormState state)
        {
            // Guard: an opening form must be ExpectedForm or the wizard ends. For example, with
            // TechInfoForm expected, opening QuestsForm finishes the wizard. Closings always go on
            // to the switch.
            if (state.IsOpened)
            {
                if (state.Type != ExpectedForm)
                {
                    DisableWizard();
                    return;
                }
            }

            switch (state.Type)
            {
                case FormType.ScientificCenterForm:
                    if (state.IsOpened)
                    {
                        // Step is set directly, so the TechTree popup is built on the next
                        // scheduled refresh, not now.
                        LastOpenedForm = FormType.ScientificCenterForm;
                        ExpectedForm = FormType.TechInfoForm;
                        Step = WizardStep.TechTree;
                    }
                    else
                    {
                        LastClosedForm = FormType.ScientificCenterForm;
                        // Closing the center after the assistant-only step ends the wizard; from
                        // any other step only the popup closes and Step stays.
                        if (Step == WizardStep.TechTreeAssistantOnly)
                            DisableWizard();
                        else
                            AppViewModel.Wizard.ClosePopup();
                    }
                    break;
                case FormType.TechInfoForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.TechInfoForm;
                        _formState = state.CurrentContextState as TechInfoContext.State;
                        if (_formState != null)
                        {
                            SceneObject sceneObject;
                            // The user read context is disposed as soon as the scene object has
                            // been fetched.
                            using (var user = Model.Base.AppModel.ReadUser())
                            {
                                sceneObject = _formState.SceneObjectRef.Get(user);
                            }
                            // The opened tech info must show the quest's target technology; any
                            // other technology ends the wizard.
                            if (sceneObject.TypeId != GetQuestState(RefState).Completions[0].ByTechnology.SotId)
                                DisableWizard();
                            else
                                SetWizardStep(WizardStep.OpenedTechInfo);
                        }
                    }
                    else
                    {
                        // A TechInfoForm close is accepted only in the SectorNavigationQuests
                        // step; otherwise the wizard ends before the close is recorded.
                        if (Step != WizardStep.SectorNavigationQuests)
                        {
                            DisableWizard();
                            return;
                        }
                        LastClosedForm = FormType.TechInfoForm;
                    }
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
                        LastClosedForm = FormType.QuestInfoForm;
                        // Closing quest info in the SectorBuilding step builds that step's popup
                        // now; from any other step the wizard ends.
                        if (Step == WizardStep.SectorBuilding)
                            SetWizardStep(WizardStep.SectorBuilding);
                        else
                            DisableWizard();
                    }
                    break;
            }
        }

        protected override void RefreshBySectorState(bool mode)
        {
            // Only entering sector mode while enabled matters here. Returning to the sector from
            // the TechTree or info tab step ends the wizard.
            if (!mode || !Enabled)
            {
                return;
            }

            if (Step == WizardStep.TechTree || Step == WizardStep.ScientificCenterInfoTab)
                DisableWizard();
        }

        protected override void RefreshByGlobalMapState(bool mode)
        {
            // Entering the global map ends the wizard in every step.
            if (mode)
                DisableWizard();
        }

        /// <summary>
        /// Unlike a direct assignment to Step, this builds the popup for the new step at once.
        /// </summary>
        public override void SetWizardStep(WizardStep step)
        {
            Step = step;
            ScheduleStep();
        }

        private void ScheduleStep()
        {
            // Steps not listed, None included, leave Parameters and the UI unchanged.
            switch (Step)
            {
                case WizardStep.QuestInfo:
                    SetQuestInfoStep();
                    break;
                case WizardStep.SectorBuilding:
                    SetSectorStep();
                    break;
                case WizardStep.TechTree:
                    SetTechTreeStep();
                    break;
                case WizardStep.OpenedTechInfo:
                    SetTechInfoStep();
                    break;
                case WizardStep.TechInfoBoost:
                    SetTechInfoBoostStep();
                    break;
                case WizardStep.SectorNavigationQuests:
                    SetQuestsStep();
                    break;
                case WizardStep.TechTreeAssistantOnly:
                    SetAssistantOnlyStep();
                    break;
                case WizardStep.ScientificCenterInfoTab:
                    SetScientificCenterInfoTabStep();
                    break;
            }
        }

        /// <summary>
        /// The initial step shows empty text and waits for the science center form from the
        /// SectorBuilding step.
        /// </summary>
        public override void SetWizardInitialStep()
        {
            Parameters = new WizardPopupParams
            {
                Text = string.Empty
            };

            ExpectedForm = FormType.ScientificCenterForm;
            Step = WizardStep.SectorBuilding;
        }

        #endregion

        #region Private functions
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

        private void SetSectorStep()
        {
            // Closes any open popup, then reuses the tech tree text and track.
            AppViewModel.Wizard.ClosePopup();
            Parameters = new WizardPopupParams
            {
                ShowClickableBlocker = _firstWizardTechQuest,
                ShowFullShade = _firstWizardTechQuest,
                ShowNavigation = true,
                ShowAssistant = _firstWizardTechQuest,
                ShowNextButton = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                NeedPlaySound = _firstWizardTechQuest,
                Text = Localizer.Instance.Localize("controls-wizardPopup-techTree"),
                Track = "sfm_11_techTree_asset"
            };
            SceneObject scientificCenter;
            using (var user = AppModel.ReadUser())
            {
                // The sector camera moves to the first research center found; with none, the
                // camera stays put.
                scientificCenter = user.Sector.GetBuildings(BuildingTypeId.BuildingIdResearchCenter, 0).FirstOrDefault();
            }
            if (scientificCenter != null)
                AppViewModel.MainScene.Context.Sector.MoveToBuilding(scientificCenter.Id);
        }

        private void SetTechTreeStep()
        {
            Parameters = new WizardPopupParams
            {
                ShowClickableBlocker = _firstWizardTechQuest,
                ShowFullShade = _firstWizardTechQuest,
                ShowNavigation = true,
                ShowAssistant = _firstWizardTechQuest,
                ShowNextButton = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                NeedPlaySound = _firstWizardTechQuest,
                Text = Localizer.Instance.Localize("controls-wizardPopup-techTree"),
                Track = "sfm_11_techTree_asset"
            };
        }

        private void SetTechInfoStep()
        {
            Parameters = new WizardPopupParams
            {
                WizardCallback = () =>
                {
                    // The technology id is read again through RefState when the callback runs, not
                    // captured when the step is built.
                    var techId = GetQuestState(RefState).Completions[0].ByTechnology.SotId;
                    WizardManager.CheckForResourcesCapacity(techId);
                },
                EnableSelectionArea = true,
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty
            };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.OpenedTechInfo);
        }

        private void SetTechInfoBoostStep()
        {
            Parameters = new WizardPopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty
            };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.TechInfoBoost);
        }

        private void SetQuestsStep()
        {
            AppViewModel.Wizard.ClosePopup();
            Parameters = new WizardPopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Right,
                Text = string.Empty
            };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);
            // Step is already SectorNavigationQuests when the forms close, and that is the only
            // step in which RefreshByFormsState accepts a TechInfoForm close.
            AppViewModel.Forms.Close();
        }

        private void SetAssistantOnlyStep()
        {
            Parameters = new WizardPopupParams
            {
                ShowFullShade = true,
                ShowClickableBlocker2 = true,
                ShowAssistant = true,
                ShowCloseButton = true,
                NeedPlaySound = true,
                Text = Localizer.Instance.Localize("controls-wizardPopup-techTreeAssistantOnly"),
                Track = "sfm_12_techTreeAssistantOnly_asset"
            };
            // This step refreshes the popup directly instead of going through UImanager.SetStep.
            AppViewModel.Wizard.RefreshPopup();
        }

        private void SetScientificCenterInfoTabStep()
        {
            // The navigation arrow shows only when the previous step was TechTree.
            var showArrow = PrevStep == WizardStep.TechTree;
            Parameters = new WizardPopupParams
            {
                ShowNavigation = showArrow,
                NavArrowType = WizardPopupContext.ArrowType.Left,
                Text = string.Empty
            };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.ScientificCenterInfoTab);
        }

        #endregion
    }
}
