/*
 * Runs a guided walkthrough for a quest whose first completion condition is a building.
 * SetQuestState decides whether the guide starts at all, and SetWizardInitialStep picks where it
 * begins from the quest's prototype id. After that, form open and close events arriving in
 * RefreshByFormsState move Step forward or end the guide. SetWizardStep and Refresh both pass
 * through ScheduleStep, which fills Parameters and tells the UI manager which step to show.
 * ExpectedForm is the one form allowed to open next, and DisableWizard puts it back to
 * QuestInfoForm when it raises the finished event.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Base.Forms.BuildingShop;
using Assets.ViewModel.Base.Popups;
using System.Linq;
using Assets.Model.Base.Gameplay.Quests.Data;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    public class SimpleBuildingWizardContext : BaseWizardContext
    {
        public SimpleBuildingWizardContext()
        {
            ExpectedForm = FormType.QuestInfoForm;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        /// <summary>
        /// Building type id from the quest's first completion condition. SetQuestState caches it,
        /// and ScheduleStep uses it to find a matching sector building.
        /// </summary>
        int _typeId;

        /// <summary>
        /// Stores the quest reference first, because GetQuestState(user) reads it on the next line.
        /// Any of three checks ends the guide before a step is set: a building under construction,
        /// missing objects for the target type, or a completed quest. Otherwise Step becomes
        /// QuestInfo.
        /// </summary>
        public override void SetQuestState(UserReadContext user, UserRef<QuestState> state)
        {
            RefState = state;
            // Requires the quest to have at least one completion entry, and the first one must
            // carry a ByBuilding condition.
            _typeId = GetQuestState(user).Completions[0].ByBuilding.SotId;

            // A building of any type under construction is enough to end the guide, not only one
            // of the quest's type.
            if (user.Sector.GetBuildingInConstructionProgress(true).Length > 0)
            {
                DisableWizard();
                return;
            }
            var type = StaticData.GetObjectType(_typeId);
            var buyingObject = user.Buying.GetBuyingObject(type);
            // Only a null MissingObjects lets the guide go on here, so a non-null but empty
            // collection still ends it. The BuildingInfoForm check in RefreshByFormsState also
            // allows an empty one.
            if (buyingObject.Buyable.MissingObjects != null)
            {
                DisableWizard();
                return;
            }
            // The completion check comes after the construction and buying checks. Any one failed
            // check ends the guide.
            if (GetQuestState(user).StateId == QuestStateId.Completed)
            {
                DisableWizard();
                return;
            }
            Step = WizardStep.QuestInfo;
        }

        /// <summary>
        /// Rebuilds the popup for whatever Step is current, using the user context the caller
        /// supplies.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            ScheduleStep(user);
        }

        /// <summary>
        /// Does not reschedule a step directly. It only flags the context through MarkAsDirty.
        /// </summary>
        public override void RefreshWizard()
        {
            MarkAsDirty();
        }

        /// <summary>
        /// Closing events always get past the first guard. Only opening events are filtered against
        /// ExpectedForm.
        /// </summary>
        protected override void RefreshByFormsState(IFormState state)
        {
            // For example, if ExpectedForm is BuildingShopForm and the quests form opens, the
            // guide ends before the switch runs.
            if (state.IsOpened && state.Type != ExpectedForm)
            {
                DisableWizard();
                return;
            }
            switch (state.Type)
            {
                case FormType.BuildingInfoForm:
                {
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.BuildingInfoForm;
                        using (UserReadContext user = AppModel.ReadUser())
                        {
                            // The context state is cast with as, so a missing or different state
                            // type yields null and skips the building check below.
                            var context = state.CurrentContextState as BuildingInfoContext.State;
                            int buildingId = GetQuestState(user).Completions[0].ByBuilding.SotId;
                            if (context != null)
                            {
                                SceneObject building = context.ObjectRef.Get(user);
                                // The shown building must be exactly the quest's type and must
                                // have no missing objects. Here a non-null, non-empty collection
                                // is what fails.
                                if (building.TypeId != buildingId || (building.Buyable.MissingObjects != null && building.Buyable.MissingObjects.Count != 0))
                                {
                                    DisableWizard();
                                    // This break leaves the switch, so SetWizardStep below is
                                    // skipped, and the using block still disposes the user
                                    // context.
                                    break;
                                }
                            }
                        }
                        // Reached when the building matches or no BuildingInfoContext.State was
                        // given. It moves to the OpenedBuildingInfo step and schedules it at once.
                        SetWizardStep(WizardStep.OpenedBuildingInfo);
                        break;
                    }
                    LastClosedForm = FormType.BuildingInfoForm;
                    // Closing building info while its own step or the boost step is active ends
                    // the guide. Closing it at other steps only records it.
                    if (Step == WizardStep.OpenedBuildingInfo || Step == WizardStep.BuildingInfoBoost)
                    {
                        DisableWizard();
                    }
                    break;
                }
                case FormType.QuestsForm:
                {
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.QuestsForm;
                        // Opening the quests form while the guide is pointing at it ends the
                        // guide.
                        if (Step == WizardStep.SectorNavigationQuests)
                        {
                            DisableWizard();
                        }
                        break;
                    }
                    LastClosedForm = FormType.QuestsForm;
                    break;
                }
                case FormType.QuestInfoForm:
                {
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.QuestInfoForm;
                        break;
                    }
                    // Only the shop and opened-building-info steps survive closing the quest info
                    // form. In those two cases only the popup is closed.
                    if (Step != WizardStep.BuildingShop && Step != WizardStep.OpenedBuildingInfo)
                    {
                        DisableWizard();
                    }
                    else
                    {
                        AppViewModel.Wizard.ClosePopup();
                    }
                    LastClosedForm = FormType.QuestInfoForm;
                    break;
                }
                case FormType.BuildingShopForm:
                {
                    if (state.IsOpened)
                    {
                        BuildingShopContext.State parameter = state.CurrentContextState as BuildingShopContext.State;
                        // A slot check applies only when the shop was opened with a slot id and
                        // the UI manager has a target slot. If either is absent, the shop is
                        // accepted.
                        if (parameter != null && parameter.SlotId.HasValue)
                        {
                            if (AppViewModel.Wizard.UImanager.TargetSlot != null)
                            {
                                // Any slot other than the target one ends the guide. The return
                                // leaves the method without recording the opened form.
                                if (parameter.SlotId.Value != AppViewModel.Wizard.UImanager.TargetSlot.Value)
                                {
                                    DisableWizard();
                                    return;
                                }
                            }
                        }
                        // This only marks the context dirty. The UI manager step is set directly
                        // two lines below.
                        RefreshWizard();
                        LastOpenedForm = state.Type;
                        AppViewModel.Wizard.UImanager.SetStep(WizardStep.BuildingShop);
                        // After the shop, the next form allowed to open is building info.
                        ExpectedForm = FormType.BuildingInfoForm;
                        break;
                    }
                    LastClosedForm = state.Type;
                    AppViewModel.Wizard.ClosePopup();
                    break;
                }
            }
        }

        /// <summary>
        /// Switching to the global map always ends the guide. Leaving it does nothing.
        /// </summary>
        protected override void RefreshByGlobalMapState(bool mode)
        {
            if (mode)
            {
                DisableWizard();
            }
        }

        /// <summary>
        /// Acts only on entering the sector while the guide is enabled.
        /// </summary>
        protected override void RefreshBySectorState(bool mode)
        {
            if (!mode || !Enabled)
            {
                return;
            }
            // Getting back to the sector after the shop, while building info is still the awaited
            // form, means the player left the shop without choosing. The guide ends.
            if (LastOpenedForm == FormType.BuildingShopForm && ExpectedForm == FormType.BuildingInfoForm)
            {
                DisableWizard();
            }
        }

        /// <summary>
        /// Restores ExpectedForm to the value the constructor uses before raising the finished
        /// event.
        /// </summary>
        private void DisableWizard()
        {
            ExpectedForm = FormType.QuestInfoForm;
            RaiseOnFinished();
        }

        /// <summary>
        /// Stores the step and then schedules it, using a user read context that the using block
        /// disposes afterwards.
        /// </summary>
        public override void SetWizardStep(WizardStep step)
        {
            Step = step;
            using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
            {
                ScheduleStep(user);
            }
        }

        /// <summary>
        /// Parameters is always reset with empty text. Step and ExpectedForm change only for the
        /// prototype ids listed. Any other id leaves them as SetQuestState set them, usually
        /// QuestInfo.
        /// </summary>
        public override void SetWizardInitialStep()
        {
            Parameters = new WizardPopupParams
                         {
                             Text = string.Empty
                         };

            QuestState qs = GetQuestState(RefState);
            // These prototype ids start the guide in the opened building info step, waiting for
            // BuildingInfoForm.
            if (qs.PrototypeId == 200114 ||
                            qs.PrototypeId == 200115 ||
                            qs.PrototypeId == 200116 ||
	                        qs.PrototypeId == 200104 ||
	                        qs.PrototypeId == 200103 ||
                            qs.PrototypeId == 200102)
            {
                ExpectedForm = FormType.BuildingInfoForm;
                Step = WizardStep.OpenedBuildingInfo;
            }
            else if (qs.PrototypeId == 200106 ||
                     qs.PrototypeId == 200107 ||
                     qs.PrototypeId == 200109 ||
                     qs.PrototypeId == 200122 ||
                     qs.PrototypeId == 200123 ||
                     qs.PrototypeId == 200146 ||
                     qs.PrototypeId == 200147 ||
                     qs.PrototypeId == 70631 ||
                     qs.PrototypeId == 70760)
            {
                // For the second list of prototype ids, the guide starts at the shop step, waiting
                // for BuildingShopForm.
                ExpectedForm = FormType.BuildingShopForm;
                Step = WizardStep.BuildingShop;
            }
        }

        /// <summary>
        /// Maps Step to its step setter. For any step without a case here, such as None, nothing
        /// happens.
        /// </summary>
        private void ScheduleStep(UserReadContext user)
        {
            switch (Step)
            {
                case WizardStep.SectorBuilding:
                    SetSectorBuildingStep();
                    break;
                case WizardStep.OpenedBuildingInfo:
                    SetBuildingInfoStep();
                    break;
                case WizardStep.BuildingInfoBoost:
                    SetBuildingInfoBoostStep();
                    break;
                case WizardStep.BuildingShop:
                    SetBuildingShopStep();
                    break;
                case WizardStep.SectorNavigationQuests:
                    SetQuestsStep();
                    break;
                case WizardStep.QuestInfo:
                    // FirstOrDefault gives null when the sector has no building of _typeId. In
                    // that case the quest info step is shown.
                    SceneObject scene = user.Sector.Buildings
                        .FirstOrDefault(b => b.TypeId == _typeId);
                    // A matching building that is already being built ends the guide instead of
                    // showing quest info.
                    if (scene != null
                        && scene.ConstructionInfo.IsInProgress)
                    {
                        DisableWizard();
                    }
                    else
                    {
                        SetQuestInfoStep();
                        break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Shows the navigation arrow pointing up and moves the UI manager to QuestInfo.
        /// </summary>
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

        private void SetSectorBuildingStep()
        {
        }

        /// <summary>
        /// Same popup shape as the other steps, plus a selection area and a callback.
        /// </summary>
        private void SetBuildingInfoStep()
        {
            Parameters = new WizardPopupParams
                         {
                             WizardCallback = () =>
                                 {
                                     // The callback reads the quest state again from RefState when
                                     // it runs, not when the step is set. It then checks resource
                                     // capacity for the building type.
                                     int typeId = GetQuestState(RefState).Completions[0].ByBuilding.SotId;
                                     WizardManager.CheckForResourcesCapacity(typeId);
                                 },
                             EnableSelectionArea = true,
                             ShowNavigation = true,
                             NavArrowType = WizardPopupContext.ArrowType.Top,
                             Text = string.Empty
                         };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.OpenedBuildingInfo);
        }

        private void SetBuildingInfoBoostStep()
        {
            Parameters = new WizardPopupParams
                         {
                             ShowNavigation = true,
                             NavArrowType = WizardPopupContext.ArrowType.Top,
                             Text = string.Empty
                         };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.BuildingInfoBoost);
        }

        /// <summary>
        /// Only sets the popup parameters. The UI manager is moved to the shop step in
        /// RefreshByFormsState when the shop form opens.
        /// </summary>
        private void SetBuildingShopStep()
        {
            Parameters = new WizardPopupParams
                         {
                             ShowNavigation = true,
                             NavArrowType = WizardPopupContext.ArrowType.Top,
                             Text = string.Empty
                         };
        }

        /// <summary>
        /// The only step setter here that uses a right-pointing arrow. It also closes forms through
        /// AppViewModel.Forms.
        /// </summary>
        private void SetQuestsStep()
        {
            Parameters = new WizardPopupParams
                         {
                             ShowNavigation = true,
                             NavArrowType = WizardPopupContext.ArrowType.Right,
                             Text = string.Empty
                         };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);
            AppViewModel.Forms.Close();
        }
    }
}
