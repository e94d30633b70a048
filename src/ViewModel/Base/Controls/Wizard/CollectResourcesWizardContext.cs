/*
 * Guides the user from a resource-collecting quest's info form to a target resource building in
 * the sector. SetQuestState binds the quest and ends the wizard if the quest is completed or no
 * target building is found; otherwise it starts at the quest info step. When the quest info form
 * closes at the SectorBuilding step set by SetWizardInitialStep, the context is marked dirty, and
 * entering the sector at that step moves the sector to the stored building. Completing the quest
 * switches to the quests pointer and refreshes the popup.
 */
using System;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    public class CollectResourcesWizardContext : BaseWizardContext
    {
        /// <summary>
        /// Building chosen by WizardManager when the quest is bound. Null means none was found, and
        /// the sector step then ends the wizard.
        /// </summary>
        private long? _targetBuildingId;

        public CollectResourcesWizardContext()
        {
            ResetWizard ();
        }
        public override void SetQuestState(UserReadContext user, UserRef<QuestState> state)
        {
            RefState = state;
            if (GetQuestState(user).StateId == QuestStateId.Completed)
            {
                DisableWizard();
                return;
            }
            // The building lookup runs only for quests that are not yet completed.
            _targetBuildingId = WizardManager.GetTargetResourceBuilding(user);
            if (_targetBuildingId.HasValue)
            {
                // The user context belongs to the caller, which disposes it.
                SetWizardStep(WizardStep.QuestInfo);
            }
            else {
                DisableWizard();
                return;
            }
            // Only a found building keeps the wizard going, at the quest info step.
            Step = WizardStep.QuestInfo;
        }
        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable (user.Quests.QuestStateChanged);
        }
        protected override void Refresh(UserReadContext user)
        {
            // On completion the popup is refreshed with blank Parameters here instead of a UI
            // manager step being set.
            if (!RefState.IsNull && GetQuestState(user).StateId == QuestStateId.Completed)
            {
                Step = WizardStep.SectorNavigationQuests; 
                Parameters = new WizardPopupParams {Text = string.Empty};
                AppViewModel.Wizard.RefreshPopup();
            }
            else ScheduleStep ();
        }
        protected override void RefreshBySectorState(bool mode)
        {
            // Leaving the sector is ignored.
            if (!mode)
                return;

            if (Step == WizardStep.SectorBuilding)
            {
                if (_targetBuildingId.HasValue)
                {
                    // The sector's MoveToBuilding is given the id stored by SetQuestState.
                    AppViewModel.MainScene.Context.Sector.MoveToBuilding(_targetBuildingId.Value);
                }
                else
                {
                    DisableWizard();
                }
            }
        }
        protected override void RefreshByGlobalMapState(bool mode)
        {
            if (mode) DisableWizard();
        }
        protected override void RefreshByFormsState(IFormState state)
        {
            // Any form that opens and is not ExpectedForm ends the wizard; closings reach the
            // switch.
            if (state.IsOpened && state.Type != ExpectedForm) 
            {
                DisableWizard();
                return;
            }
            switch(state.Type)
            {
                case FormType.QuestsForm:
                    if (state.IsOpened) LastOpenedForm = FormType.QuestsForm;
                    else LastClosedForm = FormType.QuestsForm;
                    break;
                case FormType.QuestInfoForm:
                    if (state.IsOpened) LastOpenedForm = FormType.QuestInfoForm;
                    else 
                    {
                        // Closing quest info lets the wizard continue only at SectorBuilding; at
                        // any other step, closing it ends the wizard.
                        if (Step != WizardStep.SectorBuilding) 
                        {
                            DisableWizard();
                            return;
                        }
                        AppViewModel.Wizard.ClosePopup();
                        RefreshWizard();
                        LastClosedForm = FormType.QuestInfoForm;
                    }
                    break;
            }
        }
        public override void RefreshWizard()
        {
            // Refreshing here only marks the context dirty.
            MarkAsDirty();
        }
        public sealed override void ResetWizard()
        {
            ExpectedForm = FormType.QuestInfoForm;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }
        private void DisableWizard()
        {
            ExpectedForm = FormType.QuestInfoForm;
            ResetWizard();
            RaiseOnFinished();
        }
        public override void SetWizardStep(WizardStep step)
        {
            Step = step;
            ScheduleStep ();
        }
        public override void SetWizardInitialStep()
        {
            Parameters = new WizardPopupParams {Text = string.Empty};
            // With ExpectedForm set to None, any form that opens at SectorBuilding and whose type
            // is not None ends the wizard.
            ExpectedForm = FormType.None;
            Step = WizardStep.SectorBuilding;
        }
        private void ScheduleStep()
        {
            // Only these two steps are shown here; SectorBuilding is handled by
            // RefreshBySectorState instead.
            switch (Step)
            {
                case WizardStep.SectorNavigationQuests: 
                    SetQuestsStep();
                    break;
                case WizardStep.QuestInfo: 
                    SetQuestInfoStep(); 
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
            AppViewModel.Wizard.UImanager.SetStep (WizardStep.QuestInfo);
        }
        private void SetQuestsStep()
        {        
            Parameters = new WizardPopupParams {
                ShowNavigation = true, 
                NavArrowType = WizardPopupContext.ArrowType.Right,
                Text = string.Empty
            };
            AppViewModel.Wizard.UImanager.SetStep (WizardStep.SectorNavigationQuests);
        }
    }
}
