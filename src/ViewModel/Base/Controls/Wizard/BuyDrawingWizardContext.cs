/*
 * Guides a quest to buy a drawing: move to the research center in the sector, open the scientific
 * center form, open the tech-info form of the technology the drawing belongs to, then show the
 * drawing step. SetQuestState resolves the target technology from the quest's first completion and
 * exposes its tree position through TechIndexX and TechIndexY. RefreshByFormsState sets
 * ExpectedForm one form ahead and ends the guide through DisableWizard when an unexpected form
 * opens. ScheduleStep maps Step to popup parameters, UI manager steps or a camera move. Ending the
 * guide also clears its state through ResetWizard.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.TechInfo;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    public class BuyDrawingWizardContext : BaseWizardContext
    {
        /// <summary>
        /// Holds the state of the most recently opened tech-info form. It is only read inside the
        /// form handler that assigns it.
        /// </summary>
        private TechInfoContext.State _formState;

        /// <summary>
        /// ResetWizard is sealed in this class, so this constructor call cannot reach an override
        /// in a further subclass.
        /// </summary>
        public BuyDrawingWizardContext()
        {
            ResetWizard();
        }

        /// <summary>
        /// These are the tree coordinates of the target technology. They keep their previous
        /// values, 0 at first, when no tree entry matches TypeId.
        /// </summary>
        public int TechIndexX { get; private set; }
        public int TechIndexY { get; private set; }

        public override void SetQuestState(UserReadContext user, UserRef<QuestState> questState)
        {
            RefState = questState;
            var state = GetQuestState(user);
            if (state.StateId == QuestStateId.Completed)
            {
                DisableWizard();
                return;
            }

            // TypeId changes only when the first completion names a drawing. Otherwise it keeps
            // its value, which is 0 after a reset, and the tree lookup below then searches for
            // that value. Completions must hold at least one entry.
            if (state.Completions[0].ByDrawingOrTechnology != null)
                TypeId = StaticData.GetTechnologyForDrawing(state.Completions[0].ByDrawingOrTechnology.DrawingId).Id;

            var tech = StaticData.Current.TechnologyTreeData.FirstOrDefault(t => t.TypeId == TypeId);

            if (tech != null)
            {
                TechIndexX = tech.X;
                TechIndexY = tech.Y;
            }
            ScrollIndex = 4;  
            Step = WizardStep.QuestInfo;
        }

        /// <summary>
        /// Listens to StatesChanged rather than to a single quest's state change.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Quests.StatesChanged);
        }

        private void DisableWizard()
        {
            ResetWizard();
            ExpectedForm = FormType.QuestInfoForm;
            RaiseOnFinished();
        }

        /// <summary>
        /// While the quest is open, each refresh schedules the current step again. Once it is
        /// completed, the popup closes and Step switches to quests navigation, which is shown at
        /// the next sector notification.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            var state = GetQuestState(user);
            if (state.StateId != QuestStateId.Completed)
                ScheduleStep();
            else
            {
                AppViewModel.Wizard.ClosePopup();
                Step = WizardStep.SectorNavigationQuests;
            }
        }

        /// <summary>
        /// Clears TypeId, both steps and the last opened and closed forms. ExpectedForm,
        /// Parameters, the tech indices and ScrollIndex are left untouched, which is why
        /// DisableWizard sets ExpectedForm itself afterwards.
        /// </summary>
        public sealed override void ResetWizard()
        {
            TypeId = 0;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
            LastOpenedForm = FormType.None;
            LastClosedForm = FormType.None;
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
                // Opening the scientific center makes the tech-info form the only form that may
                // open next, and shows the tech-tree step.
                case FormType.ScientificCenterForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.ScientificCenterForm;
                        ExpectedForm = FormType.TechInfoForm;
                        SetWizardStep(WizardStep.TechTree);
                    }
                    else
                    {
                        LastClosedForm = FormType.ScientificCenterForm;
                        AppViewModel.Wizard.ClosePopup();
                    }
                    break;
                case FormType.TechInfoForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.TechInfoForm;
                        _formState = state.CurrentContextState as TechInfoContext.State;
                        // If the form state is not a TechInfoContext.State, nothing changes and
                        // the guide stays on the tech-tree step.
                        if (_formState != null)
                        {
                            SceneObject technology;
                            using (UserReadContext user = AppModel.ReadUser())
                                technology = _formState.SceneObjectRef.Get(user);
                            // The opened technology must match the drawing id minus 100; any other
                            // technology ends the guide, as does a first completion that names no
                            // drawing.
                            var drawing = (GetQuestState(RefState)).Completions[0].ByDrawingOrTechnology;
                            if (drawing == null || technology.TypeId != drawing.DrawingId - 100)
                                DisableWizard();
                            else
                                SetWizardStep(WizardStep.Drawing);
                        }
                    }
                    else
                    {
                        // Closing tech info ends the guide unless quest completion has already
                        // moved Step to quests navigation.
                        if (Step != WizardStep.SectorNavigationQuests)
                        {
                            DisableWizard();
                            return;
                        }

                        LastClosedForm = FormType.TechInfoForm;
                    }
                    break;
                case FormType.QuestInfoForm:
                    if (state.IsOpened)
                        LastOpenedForm = FormType.QuestInfoForm;
                    else
                    {
                        LastClosedForm = FormType.QuestInfoForm;
                        if (Step != WizardStep.SectorBuilding)
                            DisableWizard();
                        else
                        {
                            SetWizardStep(WizardStep.SectorBuilding);
                            AppViewModel.Wizard.ClosePopup();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// When the quests-navigation step is re-applied, Step stays the same, so the second check
        /// does not end the guide. The sector-building step is also kept; any other step finishes.
        /// </summary>
        protected override void RefreshBySectorState(bool mode)
        {
            if (mode)
            {
                if (Step == WizardStep.SectorNavigationQuests)
                    SetWizardStep(WizardStep.SectorNavigationQuests);
                if (Step != WizardStep.SectorBuilding && Step != WizardStep.SectorNavigationQuests)
                    DisableWizard();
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

        private void ScheduleStep()
        {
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
                case WizardStep.SectorNavigationQuests:
                    SetQuestsStep();
                    break;
                case WizardStep.Drawing:
                    SetDrawingStep();
                    break;
                case WizardStep.ScientificCenterInfoTab:
                    SetScientificCenterInfoTabStep();
                    break;
            }
        }

        /// <summary>
        /// Arms the guide to wait for the scientific center form. The SectorBuilding step is not
        /// scheduled here, so the camera move happens on the next ScheduleStep.
        /// </summary>
        public override void SetWizardInitialStep()
        {
            Parameters = new WizardPopupParams {Text = string.Empty};
            ExpectedForm = FormType.ScientificCenterForm;
            Step = WizardStep.SectorBuilding;
        }

        private void SetQuestInfoStep()
        {
            Parameters = new WizardPopupParams {ShowNavigation = true, NavArrowType = WizardPopupContext.ArrowType.Top, Text = string.Empty};
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.QuestInfo);
        }

        /// <summary>
        /// Pans the sector view to the first research center found, after the user context has been
        /// released. If there is none, the view does not move.
        /// </summary>
        private void SetSectorStep()
        {
            Parameters = new WizardPopupParams { Text = string.Empty };
            AppViewModel.Wizard.RefreshPopup();

            SceneObject research;
            using (UserReadContext user = AppModel.ReadUser())
                research = user.Sector.GetBuildings(BuildingTypeId.BuildingIdResearchCenter).FirstOrDefault();
            if (research != null)
                AppViewModel.MainScene.Context.Sector.MoveToBuilding(research.Id);
        }

        /// <summary>
        /// The tech-tree step and the drawing step both keep the tech-info form as the only one
        /// allowed to open. Their parameters leave Text unset, unlike the other steps.
        /// </summary>
        private void SetTechTreeStep()
        {
            Parameters = new WizardPopupParams {ShowNavigation = true, NavArrowType = WizardPopupContext.ArrowType.Top};
            ExpectedForm = FormType.TechInfoForm;
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.TechTree);
        }

        private void SetDrawingStep()
        {
            Parameters = new WizardPopupParams {ShowNavigation = true, NavArrowType = WizardPopupContext.ArrowType.Top};
            ExpectedForm = FormType.TechInfoForm;
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.Drawing);
        }

        private void SetQuestsStep()
        {
            Parameters = new WizardPopupParams {ShowNavigation = true, NavArrowType = WizardPopupContext.ArrowType.Right, Text = string.Empty};
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);
        }

        private void SetScientificCenterInfoTabStep()
        {
            Parameters = new WizardPopupParams {ShowNavigation = true, NavArrowType = WizardPopupContext.ArrowType.Left, Text = string.Empty};
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.ScientificCenterInfoTab);
        }
    }
}
