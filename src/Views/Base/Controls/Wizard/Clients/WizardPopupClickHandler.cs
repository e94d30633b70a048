/*
 * Turns a click on a wizard popup control into a wizard command picked by the integer Action. 0
 * stops the voice-over, closes the popup with CloseSync and advances from the active step. 1 only
 * advances. 2 stops the sound and cancels the wizard. 3 stops the sound and closes the popup with
 * Close. Any other value does nothing.
 */
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Common.Misc.Attributes;
using Assets.Views.Base.Sound;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard.Clients
{
	public class WizardPopupClickHandler : MonoBehaviour
	{
		[EnumForInteger("WizardPopupActionTypes")]
		public int Action;

		protected void OnEnable()
		{
		}

		protected void OnClick()
		{
			// Clicks do nothing while the component is disabled or while no WizardManager instance
			// exists.
			if (!enabled)
				return;
			if (SingletonBehavior<WizardManager>.Instance == null)
				return;
			
			switch (Action)
			{
				
				case 0: // Hide and Next
					StopPlaySound();
					SingletonBehavior<WizardManager>.Instance.Popup.CloseSync();
					SingletonBehavior<WizardManager>.Instance.MakeExplicitCall(SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId);
					break;
				case 1: // Next
					SingletonBehavior<WizardManager>.Instance.MakeExplicitCall(SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId);
					break;
				
				case 2: // Cancel
					StopPlaySound();
					SingletonBehavior<WizardManager>.Instance.CancelWizard();
					break;
				case 3: // Just hide
					StopPlaySound();
					SingletonBehavior<WizardManager>.Instance.Popup.Close();
					break;
			}
		}
		private void StopPlaySound()
		{
			if (SingletonBehavior<WizardSoundClient>.Instance != null)
				SingletonBehavior<WizardSoundClient>.Instance.Stop();
		}
	}
}
