/*
 * Runs a guided walkthrough for a troops training quest. It goes from quest info to the unit shop,
 * then the unit's info form, then the queue or boost, and finally back to the quests list.
 * SetQuestState refuses to start for a completed quest or when an order for the quest's troop type
 * is already in progress. It also sets _firstWizardTroopsQuest, which chooses between the fuller
 * assistant popups and the plain arrow popups. Form events in RefreshByFormsState move Step
 * forward and set ExpectedForm, which is the only form allowed to open next. Refresh watches for
 * the quest becoming completed. DisableWizard resets Step, PrevStep and ExpectedForm to None
 * before raising the finished event.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Base.Forms.UnitInfo;
using Assets.ViewModel.Base.Popups;
using System.Linq;
using System;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    public class TroopsTrainingWizardContext : BaseWizardContext
    {
        /// <summary>
        /// True only after a quest with prototype id 200110 is set, and false after 200118. Other
        /// ids leave it unchanged. It switches the spearman step and the shade, blocker and
        /// assistant options.
        /// </summary>
        private bool _firstWizardTroopsQuest;

        public TroopsTrainingWizardContext()
        {
            ResetWizard();
        }

        /// <summary>
        /// Stores the reference before reading through it. Either end condition stops the method
        /// before the flag or the step is touched.
        /// </summary>
        public override void SetQuestState(UserReadContext user, UserRef<QuestState> questState)
        {
            RefState = questState;
            QuestState state = GetQuestState(user);
            if (state.StateId == QuestStateId.Completed)
            {
                DisableWizard();
                return;
            }
            TroopsOrder[] orders = user.Troops.Factory.GetOrdersInProgress();
            // Requires a first completion entry with a ByTroops condition. Any in-progress order
            // whose TypeId equals that troop type ends the guide.
            if (orders.Any(o => o.TypeId == (int)state.Completions[0].ByTroops.TroopsTypeId))
            {
                DisableWizard();
                return;
            }
            if (state.PrototypeId == 200110)
            {
                _firstWizardTroopsQuest = true;
            }
            if (state.PrototypeId == 200118)
            {
                _firstWizardTroopsQuest = false;
            }
            // Any quest that gets past both checks starts at QuestInfo.
            Step = WizardStep.QuestInfo;
        }

	    /// <summary>
	    /// Enables the subscriber on quest state changes, so that Refresh can notice when the quest
	    /// completes.
	    /// </summary>
	    protected override void Subscribe(UserReadContext user)
	    {
		    Subscriber.Enable(user.Quests.QuestStateChanged);
	    }

        /// <summary>
        /// Completion overrides the current step. Otherwise the current step is scheduled again.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            // Without a quest reference, the completion check is skipped and the current step is
            // scheduled.
            if (!RefState.IsNull && GetQuestState(user).StateId == QuestStateId.Completed)
            {
                Step = WizardStep.SectorNavigationQuests;
                // Step is set to the quests step without scheduling it. Forms are closed only when
                // the flag is false. The arrow is shown when RefreshBySectorState sees the sector
                // entered.
                if (!_firstWizardTroopsQuest)
                {
                    AppViewModel.Forms.Close();
                }
            }
            else
            {
                ScheduleStep();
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
        /// Acts only on entering the sector while the guide is enabled.
        /// </summary>
        protected override void RefreshBySectorState(bool mode)
        {
            if (!mode || !Enabled)
            {
                return;
            }
            // SetWizardStep leaves SectorNavigationQuests unchanged, so the check below still sees
            // it and keeps the guide running.
            if (Step == WizardStep.SectorNavigationQuests)
            {
                SetWizardStep(Step);
            }
            // Only the two sector navigation steps survive entering the sector.
            if (Step != WizardStep.SectorNavigationQuests && Step != WizardStep.SectorNavigationUnitShop)
            {
                DisableWizard();
            }
        }

        protected override void RefreshByFormsState(IFormState state)
        {
            // For example, while ExpectedForm is UnitShopForm, opening QuestsForm ends the guide.
            // Closing events are not filtered.
            if (state.IsOpened && state.Type != ExpectedForm)
            {
                DisableWizard();
                return;
            }
            switch (state.Type)
            {
                case FormType.QuestsForm:
                    {
                        if (state.IsOpened)
                        {
                            LastOpenedForm = FormType.QuestsForm;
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
                        // Closing quest info keeps the guide only at the unit shop navigation
                        // step. There the popup is closed and the context is marked dirty.
                        if (Step != WizardStep.SectorNavigationUnitShop)
                        {
                            DisableWizard();
                            break;
                        }
                        AppViewModel.Wizard.ClosePopup();
                        MarkAsDirty();
                        LastClosedForm = FormType.QuestInfoForm;
                        break;
                    }
                case FormType.UnitShopForm:
                    {
                        if (state.IsOpened)
                        {
                            LastOpenedForm = FormType.UnitShopForm;
                            AppViewModel.Wizard.ClosePopup();
                            // The factory's order count decides the branch. With no orders yet,
                            // the player is led to pick the quest's unit. Otherwise the guide
                            // moves to the queue boost step.
                            using (UserReadContext user = AppModel.ReadUser())
                            {
                                if (user.Troops.Factory.OrdersCount == 0)
                                {
                                    user.Dispose();
                                    // The spearman step is requested only for the first quest.
                                    // SetWizardStep would turn it into the huntress step otherwise
                                    // anyway.
                                    SetWizardStep((_firstWizardTroopsQuest ? WizardStep.UnitShopSpearmanQuest : WizardStep.UnitShopHuntressQuest));
                                    // After the unit is picked in the shop, the next form allowed
                                    // to open is the unit info form.
                                    ExpectedForm = FormType.UnitInfoForm;
                                    break;
                                }
                            }
                            // Reached only when at least one order exists, since the other branch
                            // breaks out of the switch.
                            SetWizardStep(WizardStep.UnitShopQueueBoost);
                            // Set after SetWizardStep, so it replaces the UnitShopForm that the
                            // queue boost step setter assigns. Any later form opening then ends
                            // the guide.
                            ExpectedForm = FormType.None;
                            break;
                        }
                        AppViewModel.Wizard.ClosePopup();
                        LastClosedForm = FormType.UnitShopForm;
                        break;
                    }
                case FormType.UnitInfoForm:
                    {
                        if (state.IsOpened)
                        {
                            LastOpenedForm = FormType.UnitInfoForm;
                            // With no UnitInfoContext.State, the type check is skipped and the
                            // step logic below still runs.
                            UnitInfoContext.State parameter = state.CurrentContextState as UnitInfoContext.State;
                            if (parameter != null)
                            {
                                TroopsTypeId typeId = (TroopsTypeId)parameter.UnitType.Id;
                                // The unit's id is cast to TroopsTypeId and must equal the quest's
                                // troop type. Any other unit ends the guide.
                                if (GetQuestState(RefState).Completions[0].ByTroops.TroopsTypeId != typeId)
                                {
                                    DisableWizard();
                                    return;
                                }
                            }
                            // Unit info opened during the queue boost step ends the guide instead
                            // of moving on.
                            if (Step == WizardStep.UnitShopQueueBoost)
                            {
                                DisableWizard();
                            }
                            else
                            {
                                // After showing unit info, the guide waits for the return to the
                                // unit shop.
                                SetWizardStep(WizardStep.OpenedUnitInfo);
                                ExpectedForm = FormType.UnitShopForm;
                                // Recorded after SetWizardStep, so PrevStep holds OpenedUnitInfo.
                                PrevStep = Step;
                            }
                        }
                        else
                        {
                            LastClosedForm = FormType.UnitInfoForm;
                            // Closing unit info keeps the shop as the awaited form, whether or not
                            // it was opened at this step.
                            ExpectedForm = FormType.UnitShopForm;
                        }
                        break;
                    }
                case FormType.BoostForm:
                    {
                        if (state.IsOpened)
                        {
                            LastOpenedForm = FormType.BoostForm;
                            // UnitBoostForm has no case in ScheduleStep, so only Step changes. The
                            // popup is not rebuilt.
                            SetWizardStep(WizardStep.UnitBoostForm);
                            ExpectedForm = FormType.UnitShopForm;
                            break;
                        }
                        LastClosedForm = FormType.BoostForm;
                        break;
                    }
            }
        }

        /// <summary>
        /// Sealed, so the call from the constructor always runs this body. Resetting ExpectedForm
        /// to None means any form opening ends the guide until a step sets another value.
        /// </summary>
        public sealed override void ResetWizard()
        {
            ExpectedForm = FormType.None;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        /// <summary>
        /// Clears the state before raising the finished event.
        /// </summary>
        private void DisableWizard()
        {
            ResetWizard();
            RaiseOnFinished();
        }

        public override void RefreshWizard()
        {
            MarkAsDirty();
        }

        /// <summary>
        /// The guide starts by pointing at the unit shop and waits for UnitShopForm. This replaces
        /// the QuestInfo start set by SetQuestState.
        /// </summary>
        public override void SetWizardInitialStep()
        {
            Parameters = new WizardPopupParams
                         {
                             Text = string.Empty
                         };
            ExpectedForm = FormType.UnitShopForm;
            Step = WizardStep.SectorNavigationUnitShop;
        }

        #region Steps

        /// <summary>
        /// Maps Step to its setter. None, UnitBoostForm and any other step without a case do
        /// nothing.
        /// </summary>
        private void ScheduleStep()
        {
            switch (Step)
            {
                case WizardStep.SectorNavigationUnitShop:
                    SetSectorNavigationUnitShopStep();
                    break;

                case WizardStep.QuestInfo:
                    SetQuestInfoStep();
                    break;
                case WizardStep.SectorNavigationQuests:
                    SetQuestsStep();
                    break;
                case WizardStep.UnitShopSpearmanQuest:
                    SetUnitShopSpearmanQuestStep();
                    break;
                case WizardStep.UnitShopHuntressQuest:
                    SetUnitShopHuntressQuestStep();
                    break;
                case WizardStep.OpenedUnitInfo:
                    SetOpenedUnitInfoStep();
                    break;
                case WizardStep.UnitShopQueueBoost:
                    SetUnitShopQueueBoostStep();
                    break;
                case WizardStep.UnitShopAssistantOnly:
                    SetUnitShopAssistantOnlyStep();
                    break;
                case WizardStep.InfantryTab:
                    SetInfantryTabStep();
                    break;
            }
        }

        /// <summary>
        /// The spearman step is only for the first quest.
        /// </summary>
        public override void SetWizardStep(WizardStep step)
        {
            Step = step;
            // For example, with the flag false, asking for UnitShopSpearmanQuest sets Step to
            // UnitShopHuntressQuest and schedules the huntress step.
            if (step == WizardStep.UnitShopSpearmanQuest && !_firstWizardTroopsQuest)
            {
                Step = WizardStep.UnitShopHuntressQuest;
            }
            ScheduleStep();
        }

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

        private void SetQuestsStep()
        {
            Parameters = new WizardPopupParams
                         {
                             ShowNavigation = true,
                             NavArrowType = WizardPopupContext.ArrowType.Right,
                             Text = string.Empty
                         };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);
        }

        private void SetSectorNavigationUnitShopStep()
        {
            Parameters = new WizardPopupParams
                         {
                             ShowNavigation = true,
                             NavArrowType = WizardPopupContext.ArrowType.Top,
                             Text = string.Empty
                         };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.SectorNavigationUnitShop);
        }

        /// <summary>
        /// The full assistant popup: shade, blocker, next button, sound, localized text and an
        /// audio track.
        /// </summary>
        private void SetUnitShopSpearmanQuestStep()
        {
            Parameters = new WizardPopupParams
                         {
                             ShowFullShade = true,
                             ShowClickableBlocker = true,
                             ShowNavigation = true,
                             ShowAssistant = true,
                             ShowNextButton = true,
                             NavArrowType = WizardPopupContext.ArrowType.Left,
                             NeedPlaySound = true,
                             Text = Localizer.Instance.Localize("controls-wizardPopup-unitShopSpearmanQuest"),
                             Track = "sfm_19_unitShopSpearmanQuest_asset"
                         };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.UnitShopSpearmanQuest);
        }

        private void SetUnitShopHuntressQuestStep()
        {
            Parameters = new WizardPopupParams
                         {
                             ShowNavigation = true,
                             NavArrowType = WizardPopupContext.ArrowType.Left,
                             Text = string.Empty
                         };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.UnitShopHuntressQuest);
        }

        private void SetOpenedUnitInfoStep()
        {
            // The shade, blocker and assistant appear only for the first quest. Navigation and the
            // next button always show.
            Parameters = new WizardPopupParams
                         {
                             WizardCallback = () =>
                                 {
                                     // The troop type is read again from RefState when the
                                     // callback runs, then passed as an int to the resource
                                     // capacity check.
                                     TroopsTypeId typeId = GetQuestState(RefState).Completions[0].ByTroops.TroopsTypeId;
                                     WizardManager.CheckForResourcesCapacity((int)typeId);
                                 },
                             EnableSelectionArea = true,
                             ShowFullShade = _firstWizardTroopsQuest,
                             ShowClickableBlocker = _firstWizardTroopsQuest,
                             ShowNavigation = true,
                             ShowAssistant = _firstWizardTroopsQuest,
                             ShowNextButton = true,
                             NavArrowType = WizardPopupContext.ArrowType.Top,
                             Text = Localizer.Instance.Localize("controls-wizardPopup-openedUnitInfo"),
                             Track = "sfm_20_openedUnitInfo_asset"
                         };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.OpenedUnitInfo);
        }

        private void SetUnitShopQueueBoostStep()
        {
            // Every option except the close button, text and track follows the first-quest flag.
            Parameters = new WizardPopupParams
                         {
                             ShowFullShade = _firstWizardTroopsQuest,
                             ShowClickableBlocker2 = _firstWizardTroopsQuest,
                             ShowAssistant = _firstWizardTroopsQuest,
                             ShowCloseButton = true,
                             NeedPlaySound = _firstWizardTroopsQuest,
                             Text = Localizer.Instance.Localize("controls-wizardPopup-unitShopQueueBoost"),
                             Track = "sfm_21_unitShopQueueBoost_asset"
                         };
            ExpectedForm = FormType.UnitShopForm;
            // The popup is refreshed in place, without moving the UI manager to a new step.
            AppViewModel.Wizard.RefreshPopup();
        }

        private void SetUnitShopAssistantOnlyStep()
        {
            Parameters = new WizardPopupParams
                         {
                             ShowFullShade = true,
                             ShowClickableBlocker2 = true,
                             ShowAssistant = true,
                             ShowCloseButton = true,
                             NeedPlaySound = true,
                             Text = Localizer.Instance.Localize("controls-wizardPopup-unitShopAssistantOnly"),
                             Track = "sfm_22_unitShopAssistantOnly_asset"
                         };
            // Assistant-only step: no form is awaited, so any form opening ends the guide.
            ExpectedForm = FormType.None;
            AppViewModel.Wizard.RefreshPopup();
        }

        private void SetInfantryTabStep()
        {
            // Stores InfantryTab as the previous step before the popup is built.
            PrevStep = Step;
            Parameters = new WizardPopupParams
                         {
                             ShowNavigation = true,
                             NavArrowType = WizardPopupContext.ArrowType.Right,
                             Text = string.Empty
                         };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.InfantryTab);
        }

        #endregion
    }
}
