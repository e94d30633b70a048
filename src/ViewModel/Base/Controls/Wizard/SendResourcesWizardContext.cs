/*
 * Runs a tutorial guide for sending resources to an alliance member. It goes from quest info to
 * the embassy, the members list and the send-resources form, and ends with the resource unit on
 * the map. SetQuestState starts the wizard only if the quest is not completed,
 * HasActiveTechnology(1052, 1) holds and the user is in an alliance with more than one member.
 * Form, sector and global map events move Step and ExpectedForm, and an unexpected form opening
 * ends the wizard. ScheduleStep maps Step to setters that build the popup parameters and pass the
 * step to the UI manager.
 */
using System.Linq;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Common.Localization;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    public class SendResourcesWizardContext : BaseWizardContext
    {
        public SendResourcesWizardContext()
        {
            // ExpectedForm is set directly to QuestInfoForm; ResetWizard would set it to None.
            ExpectedForm = FormType.QuestInfoForm;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        public override void SetQuestState(Model.Base.Gameplay.UserReadContext user, UserRef<QuestState> state)
        {
            RefState = state;
            // The checks run in order, and Membership is confirmed non-null before its Members are
            // read below.
            if (GetQuestState(user).StateId == QuestStateId.Completed)
            {
                DisableWizard();
                return;
            }
            if (!user.Technologies.HasActiveTechnology(1052, 1) || !user.Alliance.UserInAlliance || user.Alliance.Membership == null)
            {
                DisableWizard();
                return;
            }
            // At least two members are needed. An alliance of one fails and ends the wizard at the
            // check below, though ItemIndex may already have been changed.
            bool memberCheck = user.Alliance.Membership.Members != null && user.Alliance.Membership.Members.Count() > 1;
            // A leader with more than one member gets ItemIndex 1 and any non-leader gets 0. With
            // no rank, ItemIndex is unchanged.
            if (user.Alliance.UserRankId.HasValue)
            {
                if (user.Alliance.UserRankId.Value == AllianceMemberRankId.Leader && user.Alliance.Membership.Members != null && user.Alliance.Membership.Members.Count() > 1)
                {
                    ItemIndex = 1;
                }
            }
            if (user.Alliance.UserRankId.HasValue)
            {
                if (user.Alliance.UserRankId.Value != AllianceMemberRankId.Leader)
                {
                    ItemIndex = 0;
                }
            }
            if (!memberCheck)
            {
                DisableWizard();
                return;
            }
            // Only Step is set; its popup is built when ScheduleStep runs from Refresh.
            Step = WizardStep.QuestInfo;
        }

        protected override void Subscribe(Model.Base.Gameplay.UserReadContext user)
        {
            // Refresh below reschedules the current step on each quest state change.
            Subscriber.Enable<QuestState>(user.Quests.QuestStateChanged);
        }

        protected override void Refresh(Model.Base.Gameplay.UserReadContext user)
        {
            ScheduleStep();
        }

        protected override void RefreshBySectorState(bool mode)
        {
            // Returning to the sector in SectorNavigationQuests rebuilds that step. ExpectedForm
            // becomes None, so the next form that opens makes the form guard end the wizard.
            if (!mode)
                return;
            if (Step == WizardStep.SectorNavigationQuests)
            {
                SetWizardStep(Step);
                ExpectedForm = FormType.None;
            }
            else
            {
                // In this branch only SectorNavigationAlliances survives entering sector mode.
                if (Step != WizardStep.SectorNavigationQuests && Step != WizardStep.SectorNavigationAlliances)
                    DisableWizard();
            }
        }

        protected override void RefreshByGlobalMapState(bool mode)
        {
            // Entering the global map ends the wizard except in ResourceUnitOnMap. Otherwise,
            // including on leaving the map, Step becomes SectorNavigationQuests without its popup
            // being built.
            if (mode && Step != WizardStep.ResourceUnitOnMap)
                DisableWizard();
            else
                Step = WizardStep.SectorNavigationQuests;
        }

        protected override void RefreshByFormsState(IFormState state)
        {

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
                        // A quest info close is accepted only in SectorNavigationAlliances. The
                        // popup closes, a refresh is marked and the close is recorded.
                        if (Step != WizardStep.SectorNavigationAlliances)
                        {
                            DisableWizard();
                            return;
                        }
                        else
                            AppViewModel.Wizard.ClosePopup();
                        RefreshWizard();
                        LastClosedForm = FormType.QuestInfoForm;
                    }
                    break;
                case FormType.EmbassyForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.EmbassyForm;
                        // The embassy opening moves on to the members step, which sets
                        // ExpectedForm to AllianceMembersForm.
                        if (Step == WizardStep.SectorNavigationAlliances)
                            SetWizardStep(WizardStep.AllianceInfoMemebers);
                        else
                            DisableWizard();
                    }
                    else
                        LastClosedForm = FormType.EmbassyForm;
                    break;
                case FormType.AllianceMembersForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.AllianceMembersForm;
                        // ExpectedForm stays AllianceMembersForm. SendResourcesForm is accepted
                        // only after SetAllianceMemberSendStep has made it the expected form.
                        SetWizardStep(WizardStep.AllianceMember);
                    }
                    else
                    {
                        LastClosedForm = FormType.AllianceMembersForm;
                        AppViewModel.Wizard.ClosePopup();
                    }
                    break;
                case FormType.SendResourcesForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.SendResourcesForm;
                        // The send step clears ExpectedForm, and a close of this form changes
                        // nothing.
                        SetWizardStep(WizardStep.SendResourcesButton);
                    }
                    break;
            }
        }

        #region Public Functions
        public override void RefreshWizard()
        {
            MarkAsDirty();
        }

        /// <summary>
        /// Unlike the scientific wizard, this reset clears ExpectedForm to None and keeps the last
        /// opened and closed forms.
        /// </summary>
        public sealed override void ResetWizard()
        {
            ExpectedForm = FormType.None;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        /// <summary>
        /// ExpectedForm stays None after the reset, so no form opening is accepted afterwards.
        /// </summary>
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

        public override void SetWizardInitialStep()
        {
            Parameters = new WizardPopupParams
            {
                Text = string.Empty
            };

            // The initial step waits for the embassy form from the alliance navigation step.
            ExpectedForm = FormType.EmbassyForm;
            Step = WizardStep.SectorNavigationAlliances;
        }
        #endregion

        #region Private functions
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
                case WizardStep.AlliancesWrongTab:
                    SetAlliancesWrongTabStep();
                    break;
                case WizardStep.AllianceInfoMemebers:
                    SetAllianceInfoMemebersStep();
                    break;
                case WizardStep.AllianceMember:
                    SetAllianceMemberStep();
                    break;
                case WizardStep.AllianceMemberSend:
                    SetAllianceMemberSendStep();
                    break;
                case WizardStep.SendResourcesButton:
                    SetSendResourcesButtonStep();
                    break;
                case WizardStep.ResourceUnitOnMap:
                    SetResourceUnitOnMapStep();
                    break;
            }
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

        private void SetSectorNavigationAlliancesStep()
        {
            Parameters = new WizardPopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty
            };
            ExpectedForm = FormType.EmbassyForm;
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.SectorNavigationAlliances);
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

        private void SetAlliancesWrongTabStep()
        {
            Parameters = new WizardPopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Left,
                Text = string.Empty
            };
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.AlliancesWrongTab);
        }

        private void SetAllianceInfoMemebersStep()
        {
            Parameters = new WizardPopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty
            };
            ExpectedForm = FormType.AllianceMembersForm;
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.AllianceInfoMemebers);
        }

        private void SetAllianceMemberStep()
        {
            Parameters = new WizardPopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty
            };
            ExpectedForm = FormType.AllianceMembersForm;
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.AllianceMember);
        }

        private void SetAllianceMemberSendStep()
        {
            Parameters = new WizardPopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty
            };
            ExpectedForm = FormType.SendResourcesForm;
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.AllianceMemberSend);
        }

        private void SetSendResourcesButtonStep()
        {
            Parameters = new WizardPopupParams
            {
                EnableSelectionArea = true,
                WizardCallback = () => SetWizardStep(WizardStep.ResourceUnitOnMap),
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty
            };
            ExpectedForm = FormType.None;
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.SendResourcesButton);
        }

        private void SetResourceUnitOnMapStep()
        {
            Parameters = new WizardPopupParams
            {
                Text = string.Empty
            };
            // PrevStep is recorded as ResourceUnitOnMap, the step in which entering the global map
            // no longer ends the wizard.
            PrevStep = Step;
            AppViewModel.Wizard.RefreshPopup();
        }

        #endregion
    }
}
