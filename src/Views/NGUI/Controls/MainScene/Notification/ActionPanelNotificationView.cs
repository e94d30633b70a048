/*
 * Notification view shown on the Navigation layer. Binding subscribes to the shared notifications
 * context and, one frame later, tries to show a queued notification. Unbinding unsubscribes and
 * closes any popup with isManualAction false.
 */
using Assets.ViewModel.Base.Common.Navigation;

namespace Assets.Views.NGUI.Controls.MainScene.Notification
{
    public class ActionPanelNotificationView : NotificationBaseView
    {
        public override bool IsOnLayer(LayerId layerId)
        {
            return layerId == LayerId.Navigation;
        }

        public override void Bind()
        {
            if (Context == null)
            {
                return;
            }
            SubscribeView();
            StartCoroutine(DelayTryDequeueNotification());
        }

        public override void Unbind()
        {
            if (Context == null)
            {
                return;
            }
            UnSubscribeView();
            Close(false);
        }
    }
}
