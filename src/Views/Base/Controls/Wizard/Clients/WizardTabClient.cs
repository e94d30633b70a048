/*
 * Links a TabManager to wizard steps. On a listed step with SwitchTab, RunImplementation selects
 * TabToSwitch and does not call the step callback. While enabled, each tab change is checked; with
 * HideWizard, the popup closes if the active step is listed and the selected tab differs from
 * TargetTab.
 */
using System;
using Assets.Views.Base.Common.Buttons;
using Assets.Views.Base.Common.Managing;
using Assets.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard.Clients
{
	public class WizardTabClient : WizardStepClient
	{
		public enum ActionType
		{
			SwitchTab,
			HideWizard
		}

		public TabManager TabManager;
		public ActionType Action;
		public int TargetTab;
		public int TabToSwitch;

		protected void Awake()
		{
			// The enable handlers use TabManager without a check, so a missing reference fails
			// here in Awake.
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
			if (RunOnSteps.Contains(SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId) &&
			    TabManager.SelectedIndex != TargetTab && Action == ActionType.HideWizard)
			{
				SingletonBehavior<WizardManager>.Instance.Popup.CloseSync();
			}
		}

		protected override void RunImplementation(Action callback)
		{
			switch (Action)
			{
				case ActionType.SwitchTab:
					TabManager.SelectedIndex = TabToSwitch;
					break;
			}
		}
	}
}
