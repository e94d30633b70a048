/*
 * Runs a configured UI action for the current wizard step. It acts at once when the step starts
 * or, if a Collider is assigned, on the first click after that. Actions holds one int list per
 * RunOnSteps entry, indexed by ActiveStepIndex. The first int picks the action type and the
 * second, when needed, a form or popup type. An assigned ExternalCallback command is invoked
 * first, then the manager is told to complete the current step.
 */
using System;
using System.Collections.Generic;
using Assets.ViewModel.Base;
using Assets.Views.Base.Common.Binding.Commands;
using Assets.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.Nords.Controls.Wizard2.Clients
{
	public class WizardPopupActionElement : WizardStepClient
	{
		[Serializable]
		public class ActionDescription
		{
			public List<int> Actions;
		}

		public NguiCommandBinding ExternalCallback;
		public List<ActionDescription> Actions;
		public Collider Collider;

		protected void OnClick()
		{
			DoAction();
			if (Collider != null) {
				// Turning the collider off limits the element to one click per step run.
				// RunImplementation turns it on again.
				Collider.enabled = false;
			}
		}

		protected override void RunImplementation(System.Action callback)
		{
			if (Collider != null) {
				// With a collider, the action waits for OnClick. The completion callback is unused
				// in both branches.
				Collider.enabled = true;
				return;
			}

			DoAction();
		}

		private void DoAction()
		{
			HandleExternalCallback();
			if (Actions.Count > 0 &&
				ActiveStepIndex >= 0 &&
				isActiveAndEnabled) {
				// Actions needs at least ActiveStepIndex + 1 entries; for example, index 2 reads
				// Actions[2].
				var actions = Actions[ActiveStepIndex].Actions;
				
				if (actions == null || actions.Count == 0)  {
					return;
				}

				Do(actions);
			}
		}

		protected virtual void HandleExternalCallback()
		{
			if (ExternalCallback != null) {
				ExternalCallback.InvokeCommand();
				WizardManager2.Instance.MakeExplicitCall(WizardManager2.Instance.ActiveWizardStepId);
			}
		}

		private static void Do(List<int> values)
		{
			// Example: [OpenForm, (int)FormType.MailForm] opens the mail form. A first value
			// matching no case does nothing.
			var actionType = values[0];
			switch (actionType) {
				case (int)WizardPopupActionTypes.OpenForm: {
					FormType formType;
					if (!TryGetFormType(values, 1, out formType))
					{
						break;
					}

					AppViewModel.Forms.Open(formType);
					break;
				}
				case (int)WizardPopupActionTypes.CloseForm:
					AppViewModel.Forms.Close();
					break;
				case (int)WizardPopupActionTypes.OpenPopup: {
					PopupType formType;
					if (!TryGetPopupType(values, 1, out formType)) {
						break;
					}

					AppViewModel.Popups.Open(formType);
					break;
				}
				case (int)WizardPopupActionTypes.ClosePopup: {
					PopupType formType;
					if (!TryGetPopupType(values, 1, out formType)) {
						break;
					}

					AppViewModel.Popups.Close(formType);
					break;
				}
				case (int)WizardPopupActionTypes.CloseAllPopups:
					AppViewModel.Popups.CloseAllPopups();
					break;
			}
		}

		private static bool TryGetFormType(List<int> list, int index, out FormType formType)
		{
			formType = FormType.None;
			// Returns false when the list has no value at index or the value casts to None. For
			// example, [OpenForm] alone opens nothing.
			if (index >= list.Count) {
				return false;
			}

			formType = (FormType)list[index];
			if (formType == FormType.None) {
				return false;
			}

			return true;
		}

		private static bool TryGetPopupType(List<int> list, int index, out PopupType formType)
		{
			formType = PopupType.None;
			if (index >= list.Count) {
				return false;
			}

			formType = (PopupType)list[index];
			if (formType == PopupType.None) {
				return false;
			}

			return true;
		}
	}
}
