/*
 * Guides the player through a bunker quest: find the bunker in the sector, open it, open the
 * troops-sending form, then send or return troops. _isTroopsSendQuest is set from the quest
 * prototype in SetQuestState and chooses between the send branch and the return branch.
 * RefreshByFormsState moves Step on and sets ExpectedForm one form ahead, so opening a form out of
 * order ends the guide through DisableWizard. ScheduleStep turns each Step into popup Parameters
 * plus a UI manager step, a popup refresh or a camera move to the bunker. A callback on the
 * select-all step checks the troop count and then either moves to the send step or finishes.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.TroopsSending;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    public class BunkerWizardContext : BaseWizardContext
    {
        /// <summary>
        /// True when the quest prototype id equals 200149. It picks the send-troops step over the
        /// return-troops step when the bunker form opens, and it lets the troops form continue the
        /// guide whatever order it opens with.
        /// </summary>
        private bool _isTroopsSendQuest;

        public BunkerWizardContext()
        {
            ExpectedForm = FormType.QuestInfoForm;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        /// <summary>
        /// A completed quest ends the guide at once and leaves _isTroopsSendQuest as it was.
        /// Otherwise the flag is set and the guide opens on the quest-info step.
        /// </summary>
        public override void SetQuestState(UserReadContext user, UserRef<QuestState> state)
        {
            RefState = state;
            var questState = GetQuestState(user);
            if (questState.StateId == QuestStateId.Completed)
            {
                DisableWizard();
                return;
            }
            _isTroopsSendQuest = GetQuestState(user).PrototypeId == 200149;
            Step = WizardStep.QuestInfo;
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Quests.QuestStateChanged);
        }

        /// <summary>
        /// On completion, Step becomes quests navigation and the popup is refreshed with empty
        /// text. The navigation step itself is scheduled only when RefreshBySectorState sees it.
        /// Until then, each refresh schedules the current step again.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            if (!RefState.IsNull && GetQuestState(user).StateId == QuestStateId.Completed)
            {
                Step = WizardStep.SectorNavigationQuests;
                Parameters = new WizardPopupParams { Text = string.Empty };
                AppViewModel.Wizard.RefreshPopup();
            }
            else
                ScheduleStep();
        }

        /// <summary>
        /// Re-applying the quests-navigation step also sets ExpectedForm to None. After that, any
        /// opened form whose type is not None ends the guide. Any step other than SectorBuilding
        /// ends the guide.
        /// </summary>
        protected override void RefreshBySectorState(bool mode)
        {
            if (!mode)
                return;
            if (Step == WizardStep.SectorNavigationQuests)
            {
                SetWizardStep(Step);
                ExpectedForm = FormType.None; 
            }
            else if (Step != WizardStep.SectorBuilding)
                DisableWizard();
        }

        protected override void RefreshByGlobalMapState(bool mode)
        {
            if (mode)
                DisableWizard();
        }

        /// <summary>
        /// ExpectedForm moves along a chain: BunkerForm after SetWizardInitialStep,
        /// TroopsSendingForm once the bunker opens, then CommandCenter once the troops form closes.
        /// An opened form off this chain finishes the guide.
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

                        // Closing quest info continues the guide only when SetWizardInitialStep
                        // has already set the sector-building step. That step is then scheduled
                        // again and the popup is closed.
                        if (Step != WizardStep.SectorBuilding)
                            DisableWizard();
                        else
                        {
                            SetWizardStep(WizardStep.SectorBuilding);
                            AppViewModel.Wizard.ClosePopup();
                        }
                    }
                    break;
                case FormType.BunkerForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.BunkerForm;
                        // For example, a quest with the send prototype gets BunkerSendTroops; any
                        // other quest gets BunkerReturnTroops.
                        SetWizardStep(_isTroopsSendQuest ? WizardStep.BunkerSendTroops : WizardStep.BunkerReturnTroops);
                        ExpectedForm = FormType.TroopsSendingForm;
                    }
                    else
                    {
                        LastClosedForm = FormType.BunkerForm;
                        AppViewModel.Wizard.ClosePopup();
                    }
                    break;
                case FormType.TroopsSendingForm:
                    if (state.IsOpened)
                    {
                        // For a return quest, a troops form opened with an order other than Return
                        // ends the guide. If the form state is not a TroopsSendingContext.State,
                        // the cast gives null and the guide carries on.
                        var fstate = state.CurrentContextState as TroopsSendingContext.State;
                        if (fstate != null && !_isTroopsSendQuest && fstate.OrderId != TroopsOrderId.Return)
                        {
                            DisableWizard();
                            break;
                        }

                        LastOpenedForm = FormType.TroopsSendingForm;
                        SetWizardStep(WizardStep.TroopsSendFormSelectAllTroops);
                        ExpectedForm = FormType.TroopsSendingForm;
                    }
                    else
                    {
                        LastClosedForm = FormType.TroopsSendingForm;
                        // Once the troops form closes, only the command center form may open
                        // without ending the guide.
                        ExpectedForm = FormType.CommandCenter;
                    }
                    break;
            }
        }

        /// <summary>
        /// Only marks the context dirty; the actual step work happens in the later Refresh.
        /// </summary>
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
        /// Arms the guide to wait for the bunker form. The SectorBuilding step is not scheduled
        /// here, so the camera move happens when ScheduleStep next runs.
        /// </summary>
        public override void SetWizardInitialStep()
        {
            Parameters = new WizardPopupParams {Text = string.Empty};
            ExpectedForm = FormType.BunkerForm;
            Step = WizardStep.SectorBuilding;
        }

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
                case WizardStep.SectorBuilding:
                    SetSectorStep();
                    break;
                case WizardStep.BunkerSendTroops:
                    SetBunkerSendTroopsStep();
                    break;
                case WizardStep.BunkerReturnTroops:
                    SetBunkerReturnTroopsStep();
                    break;
                case WizardStep.BunkerInfoTab:
                    SetBunkerInfoTabStep();
                    break;
                case WizardStep.TroopsSendFormSelectAllTroops:
                    SetTroopsSendFormSelectAllTroopsStep();
                    break;
                case WizardStep.TroopsSendFormSendTroops:
                    SetTroopsSendFormSendTroopsStep();
                    break;
            }
        }

        private void SetQuestInfoStep()
        {
            Parameters = new WizardPopupParams {ShowNavigation = true, NavArrowType = WizardPopupContext.ArrowType.Top, Text = string.Empty};
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.QuestInfo);
        }

        /// <summary>
        /// Clears the popup text, then pans the sector view to the first bunker found. The user
        /// context is read inside a using block and is released before the move. If there is no
        /// bunker, the view stays where it is.
        /// </summary>
        private void SetSectorStep()
        {
            Parameters = new WizardPopupParams { Text = string.Empty };
            AppViewModel.Wizard.RefreshPopup();

            SceneObject building;
            using (UserReadContext user = AppModel.ReadUser())
                building = user.Sector.GetBuildings(BuildingTypeId.BuildingIdBunker).FirstOrDefault();
            if (building != null)
                AppViewModel.MainScene.Context.Sector.MoveToBuilding(building.Id);
        }

        private void SetQuestsStep()
        {
            Parameters = new WizardPopupParams {ShowNavigation = true, NavArrowType = WizardPopupContext.ArrowType.Right, Text = string.Empty};
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);
        }

        private void SetBunkerInfoTabStep()
        {
            Parameters = new WizardPopupParams {ShowNavigation = true, NavArrowType = WizardPopupContext.ArrowType.Left, Text = string.Empty};
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.BunkerInfoTab);
        }

        private void SetBunkerSendTroopsStep()
        {
            Parameters = new WizardPopupParams {ShowNavigation = true, NavArrowType = WizardPopupContext.ArrowType.Top, Text = string.Empty};
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.BunkerSendTroops);
        }

        private void SetBunkerReturnTroopsStep()
        {
            Parameters = new WizardPopupParams {ShowNavigation = true, NavArrowType = WizardPopupContext.ArrowType.Top, Text = string.Empty};
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.BunkerReturnTroops);
        }

        /// <summary>
        /// The callback checks the prototype id again through RefState at the moment it runs,
        /// instead of using _isTroopsSendQuest, and passes the result to CheckTroops.
        /// </summary>
        private void SetTroopsSendFormSelectAllTroopsStep()
        {
            Parameters = new WizardPopupParams
            {
                WizardCallback = () => { bool isBunker = GetQuestState(RefState).PrototypeId == 200149; CheckTroops(isBunker); },
                EnableSelectionArea = true,
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty
            };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.TroopsSendFormSelectAllTroops);
        }

        /// <summary>
        /// A send quest counts Troops.Get().Capacity(), and a return quest counts the troops held
        /// in the bunker. A nonzero count moves to the send step. Zero ends the guide; for example,
        /// a return quest with no troops in the bunker finishes here.
        /// </summary>
        private void CheckTroops(bool toBunker)
        {
            using (var context = AppModel.ReadUser())
            {
                long count = toBunker? context.Troops.Get().Capacity() : context.Units.GetTroopsInBunkerAmount();
                context.Dispose();
                if (count != 0)
                {
                    SetWizardStep(WizardStep.TroopsSendFormSendTroops);
                    return;
                }
                DisableWizard();
            }
        }

        private void SetTroopsSendFormSendTroopsStep()
        {
            Parameters = new WizardPopupParams {ShowNavigation = true, NavArrowType = WizardPopupContext.ArrowType.Top, Text = string.Empty};
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.TroopsSendFormSendTroops);
        }
    }
}
