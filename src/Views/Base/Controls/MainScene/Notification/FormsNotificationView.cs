/*
 * Shows the notification queue over forms and gives way to the action-panel notification view.
 * When that view raises its show event, this one unsubscribes and closes its popup. When it raises
 * its hide event, this one resubscribes and tries the next notification a frame later. Both
 * handlers do nothing until the notifications context is set.
 */
namespace Assets.Views.Base.Controls.MainScene.Notification
{
    /// <summary>
    /// Component represents last notification in the queue. It can be positioned over forms
    /// </summary>
    public class FormsNotificationView : NotificationBaseView
    {
        /// <summary>
        /// Registration in ActionPanel events handler after init
        /// </summary>
        protected override void Bind()
        {
            base.Bind();
            
            // If no action-panel view has registered yet, this view shows notifications on its own
            // with no coordination.
            if (MainSceneView.Modules.ActionPanelNotifications == null)
                return;

            MainSceneView.Modules.ActionPanelNotifications.OnShowNotifications += UnSubscribeNotifications;
            MainSceneView.Modules.ActionPanelNotifications.OnHideNotifications += SubscribeNotifications;
        }

        protected override void Unbind()
        {
            base.Unbind();

            UnSubscribeView();
            
            if (MainSceneView.Modules.ActionPanelNotifications == null)
                return;

            MainSceneView.Modules.ActionPanelNotifications.OnShowNotifications -= UnSubscribeNotifications;
            MainSceneView.Modules.ActionPanelNotifications.OnHideNotifications -= SubscribeNotifications;
        }

        private void SubscribeNotifications()
        {
            if (Context == null)
                return;

            SubscribeView();
            StartCoroutine(DelayTryDequeueNotification());
        }
        private void UnSubscribeNotifications()
        {
            if (Context == null)
                return;

            UnSubscribeView();
            Close(false);
        }
    }
}
