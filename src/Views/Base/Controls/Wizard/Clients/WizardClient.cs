/*
 * Base for components that follow WizardManager. On enable it subscribes at once if a manager
 * exists, or else waits for WizardManager.Created; on disable it drops both the subscription and
 * the pending wait.
 */
using Assets.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard.Clients
{
    public abstract class WizardClient : MonoBehaviour
    {
        /// <summary>
        /// WizardChanged runs only on the immediate path, not after a delayed subscription.
        /// Subclasses hook OnEnabled and OnDisabled rather than redefining these Unity messages.
        /// </summary>
        protected void OnEnable()
        {
            if (!SubscribeImpl())
                WizardManager.Created += DelayedSubscribe;
            else
                WizardChanged();

            OnEnabled();
        }

        protected void OnDisable()
        {
            UnsubscribeImpl();
            OnDisabled();
        }

        protected virtual void OnEnabled()
        {
            
        }

        protected virtual void OnDisabled()
        {
            
        }

        protected abstract void WizardChanged();

        private void DelayedSubscribe()
        {
            // Unsubscribing first removes the Created handler, so the handler fires only once and
            // no double subscription occurs.
            UnsubscribeImpl();
            SubscribeImpl();
        }

        private bool SubscribeImpl()
        {
            if (WizardManager.Instance == null)
                return false;
            Subscribe();
            return true;
        }

        private void UnsubscribeImpl()
        {
            WizardManager.Created -= DelayedSubscribe;
            if (WizardManager.Instance != null)
                Unsubscribe();
        }

        protected abstract void Subscribe();

        protected abstract void Unsubscribe();
    }
}
