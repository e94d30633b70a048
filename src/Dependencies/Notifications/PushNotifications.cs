/*
 * Registers for push notifications through a native Android helper and relays native callbacks to
 * app code. RegisterNotificationToken creates a persistent receiver object, wires its events to
 * static multicast callbacks, and then passes the sender id and receiver name to native code. The
 * Add methods append to those callbacks and work before or after registration, because the
 * receiver reads the static fields only when an event fires.
 */
using System;
using Assets.Dependencies.Build;
using UnityEngine;

namespace Assets.Dependencies.Notifications
{
    /// <summary>
    /// Class extract native plugin and route interface to unity.
    /// In construcotr all method should return on 'NotificationsPluginReceiver' go object
    /// </summary>
    public class PushNotifications
    {
        private const string AndroidJavaClass = "com.braredex.pushnotifications.GcmNotificationHelper";
        /// <summary>
        /// Names the receiver object and tells native code where to send its callbacks.
        /// </summary>
        public const string PushNotificationsPluginReceiverName = "NotificationsPluginReceiver";

        private static Action<string> _onTokenReceived;
        private static Action<int> _onReceiveNotificationCount;
        private static Action _onNotificationsLoaded;
        private static Action _onSupportSessionEnded;
        private static Action<string> _onAlertToRateAppResult;

        private static void CallMethod(string method, params object[] args)
        {
            using( var jc = new AndroidJavaClass(AndroidJavaClass))
            {
                jc.CallStatic( method, args );
            }
        }

        public static void RegisterNotificationToken()
        {
            // The receiver object exists before native code gets its name, so an early token
            // callback has an object to reach.
            InitReceicer();
            CallMethod( "Initialization", BuildSettings.AndroidPushNotificationsSenderId, PushNotificationsPluginReceiverName );
        }

        public static void AddRegisteredCallback(Action<string> action)
        {
            // += makes these multicast: every added handler runs in the order it was added, and a
            // handler added twice runs twice.
            _onTokenReceived += action;
        }

        public static void AddNotificationLoadeCallback(Action action)
        {
            _onNotificationsLoaded += action;
        }

        public static void AddReceiveNotificationCount(Action<int> action)
        {
            _onReceiveNotificationCount += action;
        }

        public static void AddSupportSessionEndedCallback( Action action)
        {
            _onSupportSessionEnded += action;
        }

        public static void AddSupportAlertToRateAppResultCallback(Action<string> action)
        {
            _onAlertToRateAppResult += action;
        }
        #region Misc

        private static void InitReceicer()
        {
            var receiverObject = new GameObject(PushNotificationsPluginReceiverName);
            UnityEngine.Object.DontDestroyOnLoad( receiverObject );

            var receiver = receiverObject.AddComponent<NotificationsReceiver>();
            if (receiver == null)
                return;
            // These lambdas read the static fields when they run, so handlers added after
            // registration still receive events.
            receiver.OnTokenReceived += s => {
                if(_onTokenReceived!=null)
                    _onTokenReceived(s);
            };

            receiver.OnNotificationLoaded += () => {
                if (_onNotificationsLoaded != null)
                    _onNotificationsLoaded();
            };

            receiver.OnReceiveNotificationCount += c => {
                if (_onReceiveNotificationCount != null)
                    _onReceiveNotificationCount( c );
            };

            receiver.OnSupportSessionEnded += () => {
                if (_onSupportSessionEnded != null)
                    _onSupportSessionEnded();
            };

            receiver.OnAlertToRateAppResult += (message) => {
                if (_onAlertToRateAppResult != null)
                    _onAlertToRateAppResult(message);
            };
        }

        #endregion
    }
}
