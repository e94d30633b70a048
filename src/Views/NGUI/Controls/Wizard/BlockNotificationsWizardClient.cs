/*
 * Mutes a notification view while the wizard assistant is shown. Each time the manager raises
 * ActiveWizardStepsChanged, WizardChanged copies IsWizardAssistantShown into the target's
 * SkipNotifications.
 */
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Controls.Wizard;
using Assets.Views.Base.Controls.Wizard.Clients;
using Assets.Views.NGUI.Controls.MainScene.Notification;
using UnityEngine;


namespace Assets.Views.NGUI.Controls.Wizard
{
    public class BlockNotificationsWizardClient : WizardClient
    {
        public NotificationBaseView Target;

        protected void Awake()
        {
            // Falls back to a NotificationBaseView on the same GameObject when none is assigned.
            if (!Target)
            {
                Target = GetComponent<NotificationBaseView>();
            }
        }

        protected sealed override void Subscribe()
        {
            SingletonBehavior<WizardManager>.Instance.ActiveWizardStepsChanged += WizardChanged;
        }

        protected sealed override void Unsubscribe()
        {
            SingletonBehavior<WizardManager>.Instance.ActiveWizardStepsChanged -= WizardChanged;
        }

        protected sealed override void WizardChanged()
        {
            var wizardManager = SingletonBehavior<WizardManager>.Instance;
            var isActive = wizardManager.IsWizardAssistantShown;
            // Without a target, the change is ignored.
            if (Target)
            {
                Target.SkipNotifications = isActive;
            }
        }
    }
}
