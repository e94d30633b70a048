/*
 * Guides the player through a raid-location quest: pressing the quest's attack button, viewing the
 * location on the global map, sending troops, waiting for the attack and reading the battle
 * report, then back to the sector. SetQuestState sets up the quest and its flags, and Refresh
 * either rebuilds the current step or, once the quest is completed, moves to the report. The form,
 * global map and sector callbacks advance or end the flow. ExpectedForm is changed as steps
 * advance so that only the next form in the chain may open without ending the wizard.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Messages;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Units;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.MailForm;
using Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;
using Assets.ViewModel.Base.Popups;
using System;
using System.Linq;
using UnityEngine;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    using Localization = Assets.Model.Base.Common.Localization;
    public class RaidLocationWizardContext : BaseWizardContext
    {
        /// <summary>
        /// True only for the quest whose prototype id is 200111; it controls shade, assistant and
        /// sound on several popups and is cleared after the completed-quest report is handled.
        /// </summary>
        private bool _firstLocationQuest;
		private bool _secondLocationQuest;
        /// <summary>
        /// Set when either of the two listed quests is active; controls whether the back-to-sector
        /// popup shows its navigation arrow.
        /// </summary>
        private bool _showBackToSectorArrow;

        public RaidLocationWizardContext()
        {
            ExpectedForm = FormType.QuestInfoForm;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
            // Stays -1 until SetTargetLocationId is called.
            RaidLocationId = -1;
        }

        public long RaidLocationId { get; private set; }

        #region implemented abstract members of BaseModelDrivenViewModel

        protected override void Subscribe(UserReadContext user)
        {
            // Quest state changes are the event that drives Refresh toward the completed-quest
            // branch.
            Subscriber.Enable(user.Quests.QuestStateChanged);
        }
        public override void SetQuestState(UserReadContext user, UserRef<QuestState> state)
        {
            RefState = state;

            // A quest that is already completed ends the wizard before any step is set.
            if (GetQuestState(user).StateId == QuestStateId.Completed)
            {
                DisableWizard();
                return;
            }

            // Each flag is set from the prototype id. For example, prototype id 200119 gives
            // _firstLocationQuest false, _secondLocationQuest true and _showBackToSectorArrow
            // true.
            _firstLocationQuest = GetQuestState(user).PrototypeId == 200111;
			_secondLocationQuest = GetQuestState(user).PrototypeId == 200119;
            _showBackToSectorArrow = _firstLocationQuest || _secondLocationQuest;
            // Only the step is recorded here; its popup is built on the next ScheduleStep, for
            // example from Refresh.
            Step = WizardStep.QuestAttackButton;
        }
        /// <summary>
        /// When the quest completes, the next step depends on how far the player got: still at the
        /// attack button ends the tutorial, the first quest jumps to the newest military report,
        /// otherwise the report step is set up.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            if (!RefState.IsNull && GetQuestState(user).StateId == QuestStateId.Completed)
            {
                if (Step == WizardStep.QuestAttackButton)
                {
					DisableWizard();
                    return;
                }
                if (_firstLocationQuest)
                {
                    // Sorting by body time in descending order and taking the first gives the
                    // newest military report, or null when there are none.
                    var message = user.Messages.Repository.GetReports(AdviserTypeId.Military).OrderByDescending((m => m.Body.Time)).FirstOrDefault();

                    if (message != null)
                    {
                        AppViewModel.Wizard.ClosePopup();
                        // SetWizardStep runs before _firstLocationQuest is cleared on the next
                        // line, so the report popup is still built with NeedPlaySound true.
                        SetWizardStep(WizardStep.MilitaryReport);
                    }
                    // The flag is cleared whether or not a report was found, so later refreshes of
                    // a completed quest take the path below.
                    _firstLocationQuest = false;
                    return;
                }

                if (LastOpenedForm == FormType.QuestInfoForm && Step == WizardStep.QuestAttackButton)
                {
                    DisableWizard();
                }
                else
                {
                    // The report popup parameters are built here; the popup is shown when the
                    // battle result form opens.
                    SetWizardStep(WizardStep.MilitaryReport);
                }
            }
            else
            {
                // While the quest is not completed, the popup for the current step is rebuilt.
                ScheduleStep();
            }
        }

        public override void RefreshWizard()
        {
            MarkAsDirty();
        }

        protected override void RefreshByFormsState(IFormState state)
        {
            // Guard: opening any form other than ExpectedForm ends the wizard.
            if (state.IsOpened && state.Type != ExpectedForm)
            {
                DisableWizard();
                return;
            }

            switch (state.Type)
            {
                case FormType.QuestsForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.QuestsForm;
                        // Opening the quest list ends the wizard, even though ExpectedForm let it
                        // past the guard.
                        DisableWizard();
                    }
                    else
                    {
                        LastClosedForm = FormType.QuestsForm;
                    }
                    break;
                case FormType.QuestInfoForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.QuestInfoForm;
                    }
                    else
                    {
						// Closing quest info only keeps the wizard alive after the attack button
						// callback has moved Step to GlobalMap.
						if (Step != WizardStep.GlobalMap)
                        {
                            DisableWizard();
                            return;
                        }
                        LastClosedForm = FormType.QuestInfoForm;
                    }
                    break;

                case FormType.TroopsSendingForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.TroopsSendingForm;
                        // The step is set before ExpectedForm is assigned, so the send-troops
                        // popup is built while the troops form is expected.
                        SetWizardStep(WizardStep.TroopsSendFormSendTroops);
                        ExpectedForm = FormType.TroopsSendingForm;
                    }
                    else
                    {
                        // Closing the troops form after troops were sent keeps the wizard and
                        // refreshes the in-progress popup; closing it at any other step ends the
                        // wizard.
                        if (Step == WizardStep.RaidAttackInProgress)
                        {
                            AppViewModel.Wizard.RefreshPopup();
                        }
                        else
                        {
                            DisableWizard();
                        }
                        LastClosedForm = FormType.TroopsSendingForm;
                    }
                    break;

                case FormType.BattleResultForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.BattleResultForm;
                        // The report popup prepared in Refresh is shown only if the battle result
                        // form opens at the MilitaryReport step.
                        if (Step == WizardStep.MilitaryReport)
                        {
                            AppViewModel.Wizard.RefreshPopup();
                        }
                        else
                        {
                            DisableWizard();
                        }
                    }
                    else
                    {
                        // Closing the battle result form always moves on to the back-to-sector
                        // step.
                        SetWizardStep(WizardStep.BackToSector);
                        LastClosedForm = FormType.BattleResultForm;
                    }
                    break;
            }
        }

        protected override void RefreshByGlobalMapState(bool mode)
        {
            if (mode)
            {
                // Entering the global map does something only at the GlobalMap step; the popup
                // gets full shade, assistant and sound only for the first location quest.
                if (Step != WizardStep.GlobalMap)
                {
                    return;
                }

                Parameters = new WizardPopupParams
                {
                    ShowClickableBlocker = _firstLocationQuest,
                    ShowFullShade = _firstLocationQuest,
                    ShowNavigation = true,
                    ShowAssistant = _firstLocationQuest,
                    ShowNextButton = true,
                    NavArrowType = WizardPopupContext.ArrowType.Top,
                    NeedPlaySound = _firstLocationQuest,
                    Text = Localization.Localizer.Instance.Localize("controls-wizardPopup-globalMapLocationInfo"),
                    Track = "sfm_30_globalMapLocationInfo_asset",
                };
            }
            else
            {
                if (Step == WizardStep.BackToSector)
                {
                    // Leaving the global map at the BackToSector step switches to pointing at the
                    // sector's quests; leaving it at any other step ends the wizard.
                    Step = WizardStep.SectorNavigationQuests;

                    Parameters = new WizardPopupParams
                    {
                        ShowNavigation = true,
                        NavArrowType = WizardPopupContext.ArrowType.Right,
                    };

                    AppViewModel.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);
                }
                else
                {
                    DisableWizard();
                }
            }
        }
        #endregion
        /// <summary>
        /// Unlike ResetWizard in other wizards, this leaves Step and PrevStep unchanged and only
        /// clears ExpectedForm before raising the finished event.
        /// </summary>
        private void DisableWizard()
        {
            ExpectedForm = FormType.None;
            RaiseOnFinished();
        }

        public override void SetWizardStep(WizardStep step)
        {
            // The outgoing step is kept in PrevStep before the new one is applied.
            PrevStep = Step;
            Step = step;
            ScheduleStep();
        }
        public override void SetWizardInitialStep()
        {
            // Sets an empty-text popup and no expected form; Step is left for SetQuestState to
            // choose.
            Parameters = new WizardPopupParams{ Text = string.Empty };
            ExpectedForm = FormType.None;
        }
        private void ScheduleStep()
        {
            // GlobalMap and SectorNavigationQuests are not listed here, so their popups are only
            // built by the global map handler.
            switch (Step)
            {
                case WizardStep.QuestAttackButton:
                    SetQuestAttackButtonStep();
                    break;

                case WizardStep.RaidLocationAttackButton:
                    SetRaidLocationAttackButtonStep();
                    break;

                case WizardStep.TroopsSendFormSelectTroops:
                    SetTroopsSendFormSelectTroopsStep();
                    break;
                case WizardStep.TroopsSendFormSendTroops:
                    SetTroopsSendFormSendTroopsStep();
                    break;

                case WizardStep.RaidAttackInProgress:
                    SetRaidAttackInProgressStep();
                    break;

                case WizardStep.MilitaryReport:
                    SetMilitaryReportStep();
                    break;

                case WizardStep.BackToSector:
                    SetBackToSectorStep();
                    break;

                case WizardStep.GlobalMapAssistantOnly:
                    SetGlobalMapAssistantOnlyStep();
                    break;
            }
        }

        private void SetBackToSectorStep()
        {
            Parameters = new WizardPopupParams
            {
                ShowNavigation = _showBackToSectorArrow,
                NavArrowType = WizardPopupContext.ArrowType.Top,
            };

            AppViewModel.Wizard.UImanager.SetStep(WizardStep.BackToSector);
        }

        public void SetTargetLocationId(long id)
        {
            RaidLocationId = id;
        }
        
        private void SetQuestAttackButtonStep()
        {
            Parameters = new WizardPopupParams
            {
                EnableSelectionArea = true,
                WizardCallback = () =>
                {
                    // Only Step is changed, without ScheduleStep; the global map popup is built
                    // later, when RefreshByGlobalMapState sees the map open at this step.
                    Step = WizardStep.GlobalMap;
                },
                ShowNavigation = true,
                ResetSelectionAreaAfterClick = true,
                NavArrowType = WizardPopupContext.ArrowType.Left,
                Text = string.Empty,
            };

			AppViewModel.Wizard.UImanager.SetStep(WizardStep.QuestAttackButton);
        }

        private void SetRaidLocationAttackButtonStep()
        {
            Parameters = new WizardPopupParams
            {
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty,
            };

            AppViewModel.Wizard.UImanager.SetStep(WizardStep.RaidLocationAttackButton);
            // After the UI step is set, the troops sending form becomes the one form that may
            // open.
            ExpectedForm = FormType.TroopsSendingForm;
        }

        private void SetTroopsSendFormSelectTroopsStep()
        {
            Parameters = new WizardPopupParams
            {
                WizardCallback = () =>
                {
                    SetWizardStep(WizardStep.TroopsSendFormSendTroops);
                },
                EnableSelectionArea = true,
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty,
            };

            AppViewModel.Wizard.UImanager.SetStep(WizardStep.TroopsSendFormSelectTroops);
        }

        private void SetTroopsSendFormSendTroopsStep()
        {
            Parameters = new WizardPopupParams
            {
                EnableSelectionArea = true,
                WizardCallback = () =>
                {
					// The popup is closed before the in-progress step replaces its parameters;
					// that step refreshes nothing itself and is shown when the troops form closes.
					AppViewModel.Wizard.ClosePopup();
                    SetWizardStep(WizardStep.RaidAttackInProgress);
                },
				ShowClickableBlocker = _firstLocationQuest,
				ShowFullShade = _firstLocationQuest,
                ShowNavigation = true,
                ShowAssistant = _firstLocationQuest,
                ShowNextButton = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
				NeedPlaySound = _firstLocationQuest,
                Text = Localization.Localizer.Instance.Localize("controls-wizardPopup-troopsSendingInfo"),
				Track = "sfm_32_troopsSendingInfo_asset",
            };

            AppViewModel.Wizard.UImanager.SetStep(WizardStep.TroopsSendFormSendTroops);
        }

        private void SetRaidAttackInProgressStep()
        {
            Parameters = new WizardPopupParams
            {
                ShowClickableBlocker = _firstLocationQuest,
				ShowFullShade = _firstLocationQuest,
                ShowAssistant = _firstLocationQuest,
                ShowCloseButton = true,
                NeedPlaySound = _firstLocationQuest,
                Text = Localization.Localizer.Instance.Localize("controls-wizardPopup-globalMapUnitInWay"),
                Track = "sfm_33_globalMapUnitInWay_asset",
            };

            // From here only the battle result form may open without ending the wizard.
            ExpectedForm = FormType.BattleResultForm;
        }

        private void SetMilitaryReportStep()
        {
            // These parameters are not shown yet; the battle result form handler refreshes the
            // popup when that form opens.
            Parameters = new WizardPopupParams
            {
                ShowClickableBlocker = true,
                ShowFullShade = true,
                ShowAssistant = true,
				ShowCloseButton = true,
                NeedPlaySound = _firstLocationQuest,
                Text = Localization.Localizer.Instance.Localize("controls-wizardPopup-raidLocationQuestBattleReport"),
                Track = "sfm_34_raidLocationQuestBattleReport_asset",
            };
        }

	    private void SetGlobalMapAssistantOnlyStep()
		{
			Parameters = new WizardPopupParams
			{
                ShowFullShade = true,
                ShowClickableBlocker2 = true,
				ShowNavigation = true,
                ShowAssistant = true,
				ShowCloseButton = true,
				NeedPlaySound = true,
				Text = Localization.Localizer.Instance.Localize("controls-wizardPopup-globalMapInfo"),
				Track = "sfm_29_globalMapInfo_asset",
			};

            // No form is expected at this step, so opening any form ends the wizard, and the popup
            // is refreshed right away.
            ExpectedForm = FormType.None;
            AppViewModel.Wizard.RefreshPopup();
		}
	}
}
