using System;
using Assets.Views.Base.Controls.MainScene.Navigation;

namespace Assets.Views.Base.Controls.MainScene.Notification
{
    /// <summary>
    /// Component represents last notification in the queue. It can be positioned with ActionPanel or independently
    /// </summary>
    public class ActionPanelNotificationView : NotificationBaseView, IGentlyDisabler
    {
        public event Action OnShowNotifications; 
        public event Action OnHideNotifications;

        public bool GentlyDisabled { get; private set; }

        /// <summary>
        /// Registration in MainSceneView modules after init
        /// </summary>
        protected override void OnAwake()
        {
             // Registers itself so FormsNotificationView instances can hook the show and hide
             // events when they bind.
             MainSceneView.Modules.ActionPanelNotifications = this;
            
            if (!GentlyDisabled)
                SubscribeView();
        }

        /// <summary>
        /// enable system, use with ACCESS
        /// </summary>
        public void EnableGently()
        {
            GentlyDisabled = false;

            // wait for initialization
            if (Context == null)
                return;

            SubscribeView();

            if (OnShowNotifications != null)
                OnShowNotifications();

            // Dequeue is deferred one frame so listeners of OnShowNotifications can react before a
            // popup starts.
            StartCoroutine(DelayTryDequeueNotification());
        }

        /// <summary>
        /// Disable system smoothly. Complete animation, use with ACCESS
        /// </summary>
        public void DisableGently()
        {
            GentlyDisabled = true;
            
            // wait for initialization
            if (Context == null)
                return;

            UnSubscribeView();

            // Passing false marks the close as not user-driven; any running animation is cut short
            // and no further notices are queued.
            Close(false);

            if (OnHideNotifications != null)
                OnHideNotifications();
        }
    }
}
