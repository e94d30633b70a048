/*
 * Suppresses a notification view while the wizard assistant is shown or one of the listed steps is
 * active. On each step change it closes the view and sets its skip flag accordingly. An empty
 * Steps list means only the assistant's visibility matters.
 */
using System;
using System.Collections.Generic;
using Assets.Views.Base.Common.Misc;
using Assets.Views.NGUI.Controls.MainScene.Notification;
using UnityEngine;

namespace Assets.Views.Nords.Controls.Wizard2.Clients
{
	public class BlockNotificationsWizardClient : WizardClient
	{
		public NotificationBaseView Target;
		[WizardEnumsHelpers.WizardStepIdAsInt]
		public List<int> Steps;

		protected void Awake()
		{
			if (!Target) {
				// Falls back to a notification view on the same object when none is assigned.
				Target = GetComponent<NotificationBaseView>();
			}
		}

		protected sealed override void Subscribe()
		{
			WizardManager2.Instance.ActiveWizardStepsChanged += WizardChanged;
		}

		protected sealed override void Unsubscribe()
		{
			WizardManager2.Instance.ActiveWizardStepsChanged -= WizardChanged;
		}

		protected sealed override void WizardChanged()
		{
			var manager = WizardManager2.Instance;
			bool skip = manager.IsWizardAssistantShown;
			if (Steps.Count != 0) {
				skip |= Steps.Contains(manager.ActiveWizardStepId);
			}

			if (Target) {
				if (skip) {
					Target.CloseExternally();
				}
				// The flag is also written when neither condition holds, which clears it and lets
				// notifications through again.
				Target.SkipNotifications = skip;
			}
		}
	}
}
