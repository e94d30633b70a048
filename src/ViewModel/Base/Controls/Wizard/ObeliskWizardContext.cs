/*
 * Shows a guided popup on the obelisk skill tree, then points the player at developing a skill,
 * reacting to changes in the user's skills. ScheduleStep is the only place where Step becomes
 * Parameters and a UI manager step. The popup's callback advances from ObeliskTreeElement to
 * ObeliskDevelopSkill and opens the skill info popup. The run ends if a skill is already being
 * researched, the player enters sector mode, or any form other than ExpectedForm opens.
 * DisableWizard restores ExpectedForm to QuestInfoForm and raises the finished event.
 */
using System.Linq;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Skills;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    public class ObeliskWizardContext : BaseWizardContext
    {
        #region ctor

        public ObeliskWizardContext()
        {
            ExpectedForm = FormType.QuestInfoForm;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        #endregion

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Skills.OnChanged);
        }

        #region methods

        /// <summary>
        /// Runs on skill changes. Once research starts the wizard finishes; otherwise the current
        /// step is redrawn.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            if (user.Skills.IsSkillResearching()) DisableWizard();
            else ScheduleStep();
        }

        protected override void RefreshBySectorState(bool mode)
        {
            if (mode)
            {
                DisableWizard();
            }
        }

        protected override void RefreshByFormsState(IFormState state)
        {
            // Closing a form is ignored; only opening one other than ExpectedForm ends the run.
            if (state.IsOpened && state.Type != ExpectedForm)
            {
                DisableWizard();
            }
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

        private void ScheduleStep()
        {
            switch (Step)
            {
                case WizardStep.ObeliskTreeElement:
                    ExpectedForm = FormType.ObeliskForm;
                    // The first skill-tree entry with TypeId 1 is captured now and passed to the
                    // skill info popup when the callback runs. FirstOrDefault yields null if no
                    // entry matches.
                    var skill = StaticData.Current.SkillTreeData.FirstOrDefault(s => s.TypeId == 1);
                    Parameters = new WizardPopupParams
                    {
                        WizardCallback = () =>
                        {
                            // The step switches first, which closes the wizard popup, and only
                            // then does the skill info popup open.
                            SetWizardStep(WizardStep.ObeliskDevelopSkill);
                            AppViewModel.Popups.Open(PopupType.SkillInfoPopup, skill);
                        },
                        EnableSelectionArea = true,
                        ShowFullShade = true,
                        ShowClickableBlocker = true,
                        ShowNavigation = true,
                        ShowAssistant = true,
                        ShowNextButton = true,
                        NeedPlaySound = true,
                        NavArrowType = WizardPopupContext.ArrowType.Top,
                        Text = Localizer.Instance.Localize("controls-wizardPopup-obeliskInfo"),
                        Track = "sfm_27_obeliskInfo_asset",
                    };
                    AppViewModel.Wizard.UImanager.SetStep(WizardStep.ObeliskTreeElement);
                    break;

                // ExpectedForm stays ObeliskForm from the previous step, so opening any other form
                // still ends the run.
                case WizardStep.ObeliskDevelopSkill:
                    AppViewModel.Wizard.ClosePopup();
                    Parameters = new WizardPopupParams { ShowNavigation = true, Text = string.Empty };
                    AppViewModel.Wizard.UImanager.SetStep(WizardStep.ObeliskDevelopSkill);
                    break;
            }
        }

        #endregion
    }
}
