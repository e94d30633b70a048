/*
 * Base for components that react to WizardManager2. On enable, if the manager exists it subscribes
 * at once and applies the current state; otherwise it waits for the manager's Created event.
 * Subclasses supply Subscribe, Unsubscribe and WizardChanged. Disabling removes both the Created
 * hook and the subscription.
 */
using UnityEngine;

namespace Assets.Views.Nords.Controls.Wizard2.Clients
{
	public abstract class WizardClient : MonoBehaviour
	{
		protected void OnEnable()
		{
			bool instanceExists = SubscribeImpl();
			if (!instanceExists) {
				WizardManager2.Created += DelayedSubscribe;
			}
			else {
				WizardChanged();
			}

			OnEnabled();
		}

		protected void OnDisable()
		{
			UnsubscribeImpl();
			OnDisabled();
		}

		protected virtual void OnEnabled()
		{}

		protected virtual void OnDisabled()
		{}

		protected abstract void WizardChanged();
		protected abstract void Subscribe();
		protected abstract void Unsubscribe();

		private void DelayedSubscribe()
		{
			// Unsubscribing first also drops the Created hook, so this runs once per enable.
			// Unlike OnEnable, it does not call WizardChanged, so the subclass reacts only on the
			// next step change.
			UnsubscribeImpl();
			SubscribeImpl();
		}

		private bool SubscribeImpl()
		{
			if (Views.Base.Common.Misc.SingletonBehavior <WizardManager2>.Instance == null) {
				return false;
			}

			Subscribe();
			return true;
		}

		private void UnsubscribeImpl()
		{
			WizardManager2.Created -= DelayedSubscribe;
			if (Views.Base.Common.Misc.SingletonBehavior<WizardManager2>.Instance != null) {
				Unsubscribe();
			}
		}
	}
}
