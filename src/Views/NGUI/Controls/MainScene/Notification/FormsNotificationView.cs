/*
 * Notification view for the Forms layer that also drives a camera. The camera is switched on when
 * a notification starts opening and off once its close finishes. Otherwise Bind and Unbind match
 * the action panel view: Bind subscribes and tries a dequeue a frame later, and Unbind
 * unsubscribes and closes.
 */
using Assets.ViewModel.Base.Common.Navigation;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.MainScene.Notification
{
    public class FormsNotificationView: NotificationBaseView
    {
        public override bool IsOnLayer(LayerId layerId)
        {
            return layerId == LayerId.Forms;
        }

        public override void Bind()
        {
            // The camera is searched for even when Context is null, and only until one is found.
            // GetComponentInChildren also checks the parent object itself.
            if (!_notificationCamera)
            {
                _notificationCamera = FindCamera();
            }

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

        protected override void NotificationOpened()
        {
            base.NotificationOpened();
            if (_notificationCamera)
            {
                _notificationCamera.enabled = true;
            }
        }

        protected override void NotificationClosed()
        {
            base.NotificationClosed();
            if (_notificationCamera)
            {
                _notificationCamera.enabled = false;
            }
        }

        private Camera _notificationCamera;
        private Camera FindCamera()
        {
            var rootGo = transform.parent.gameObject;
            return rootGo.GetComponentInChildren<Camera>();
        }
    }
}
