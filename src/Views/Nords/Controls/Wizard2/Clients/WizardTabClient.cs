/*
 * Ties a wizard step to a tab control. When the step runs and the tab isn't TargetTab, it switches
 * the tab, closes the wizard popup or cancels the wizard. While enabled it also listens for tab
 * changes and, for HideWizard, closes the popup whenever the user leaves TargetTab during one of
 * the RunOnSteps steps.
 */
using System;
using Assets.Views.Base.Common.Buttons;
using Assets.Views.Base.Common.Misc;

namespace Assets.Views.Nords.Controls.Wizard2.Clients
{
    public class WizardTabClient : WizardStepClient
    {
        public TabManager TabManager;
        public ActionType Action;
        public int TargetTab;
        public int TabToSwitch;

        protected void Awake()
        {
            if (TabManager == null)
                throw new InvalidOperationException("WizardTabClient.TabManager required!");
        }

        protected override void OnDisabled()
        {
            TabManager.OnSelectedIndexChanged -= HandleTab;
        }

        protected override void OnEnabled()
        {
            TabManager.OnSelectedIndexChanged += HandleTab;
        }

        private void HandleTab()
        {
            // RunOnSteps comes from WizardStepClient; leaving TargetTab is ignored outside those
            // steps and for the other actions.
            if (RunOnSteps.Contains(SingletonBehavior<WizardManager2>.Instance.ActiveWizardStepId) &&
                TabManager.SelectedIndex != TargetTab &&
                Action == ActionType.HideWizard)
                SingletonBehavior<WizardManager2>.Instance.Popup.CloseSync();
        }

        protected override void RunImplementation(Action callback)
        {
            // If the tab is already TargetTab, none of the actions are taken.
            if (TabManager.SelectedIndex == TargetTab)
                return;

            switch (Action)
            {
                case ActionType.HideWizard:
                    SingletonBehavior<WizardManager2>.Instance.Popup.CloseSync();
                    break;
                case ActionType.SkipWizard:
                    SingletonBehavior<WizardManager2>.Instance.CancelWizard(false);
                    break;
                case ActionType.SwitchTab:
                    TabManager.SelectedIndex = TabToSwitch;
                    break;
            }
        }

        public enum ActionType
        {
            SwitchTab, HideWizard, SkipWizard
        }
    }
}
