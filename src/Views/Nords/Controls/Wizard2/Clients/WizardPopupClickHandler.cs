/*
 * Maps a click on a wizard popup button to a WizardManager2 action chosen by the integer Action
 * field. The actions are: close the popup and complete the step, complete the step only, cancel
 * the wizard, or just close the popup. Every case except GoNext stops the wizard voice first.
 * Clicks are ignored while disabled or when no manager exists.
 */
using System;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Common.Misc.Attributes;
using Assets.Views.Base.Popups;
using UnityEngine;

namespace Assets.Views.Nords.Controls.Wizard2.Clients
{
	public class WizardPopupClickHandler : MonoBehaviour
	{
		public enum WizardPopupActionTypes
		{
			CloseWizard,
			GoNext,
			CancelWizard,
			ClosePopup
		}

		/// <summary>
		/// Values follow the nested enum order, 0 CloseWizard through 3 ClosePopup. Any other value
		/// matches no case and does nothing.
		/// </summary>
		[EnumForInteger("WizardPopupActionTypes")]
		public int Action;

		protected void OnClick()
		{
			if (!enabled) {
				return;
			}

			if(SingletonBehavior< WizardManager2 >.Instance == null) {
				return ;
			}

			switch((WizardPopupActionTypes)Action)
			{
				case WizardPopupActionTypes.CloseWizard:
				{
					StopPlaySound();
					// The popup is closed synchronously before the step is completed.
					SingletonBehavior<WizardManager2>.Instance.Popup.CloseSync();
					SingletonBehavior<WizardManager2>.Instance.MakeExplicitCall(SingletonBehavior< WizardManager2 >.Instance.ActiveWizardStepId);
				} break;
				case WizardPopupActionTypes.GoNext:
				{
					SingletonBehavior<WizardManager2>.Instance.MakeExplicitCall(SingletonBehavior< WizardManager2 >.Instance.ActiveWizardStepId);
				} break;
				case WizardPopupActionTypes.CancelWizard:
				{
					StopPlaySound();
					SingletonBehavior<WizardManager2>.Instance.CancelWizard(true);
				} break;
				case WizardPopupActionTypes.ClosePopup:
				{
					StopPlaySound();
					SingletonBehavior<WizardManager2>.Instance.Popup.Close();
				} break;
			}
		}

		private void StopPlaySound()
		{
			if (SingletonBehavior<WizardSoundClient>.Instance != null) {
				SingletonBehavior<WizardSoundClient>.Instance.Stop();
			}
		}
	}
}
