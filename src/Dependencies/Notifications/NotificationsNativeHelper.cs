using Json;
using Assets.Model.Base.Gameplay.Tracking;
using UnityEngine;

namespace Assets.Dependencies.Notifications
{
    /// <summary>
    /// Reads and writes the native log of push notifications and how the app was opened.
    /// </summary>
    public static class NotificationsNativeHelper
    {
        /// <summary>
        ///     Name of class which take part in processes tracking
        /// </summary>
        private const string AndroidHelperClass = "com.braredex.notifications.logs.NotificationTrackingHelper";

        private static void CallMethod(string methodName, params object[] args)
        {
            using (var jc = new AndroidJavaClass( AndroidHelperClass ))
            {
                jc.CallStatic( methodName, args );
            }
        }

        private static T CallMethod<T>(string methodName, params object[] args)
        {
            using (var jc = new AndroidJavaClass( AndroidHelperClass ))
            {
                return jc.CallStatic<T>( methodName, args );
            }
        }

        /// <summary>
        ///     Get native code for how application start:
        ///     DefaultStart=0,
        ///     NotificationStart=3,
        ///     ButtonStart = 4
        /// </summary>
        public static int GetOpenReason()
        {
            return CallMethod<int>( "GetOpenReason" );
        }

        /// <summary>
        ///     Mark that last notification was faled. Call at point outside after gor foreground
        //      At first need setup all server requests status. If in them error code then notificaation is failed
        /// </summary>
        public static void MarkLastAsFailed(string id, PushNotificationClientActionId actionId)
        {
            // The enum is passed as its int value, since native code gets a plain number.
            CallMethod( "MarkLastAsFailed", id, (int) actionId );
        }

        /// <summary>
        ///     Get log of last push notification. Extract deserialized
        /// </summary>
        public static NotificationData GetLastNotification()
        {
            // An empty or null string means no notification is logged, and null is returned.
            var json = CallMethod<string>( "GetLastNotification" );
            return string.IsNullOrEmpty( json ) 
                ? null
                : JsonMain.FromJsonStr<NotificationData>( json);
        }

        /// <summary>
        /// Ouput staticstic by faled notification
        /// </summary>
        public static string GetFailedsJson()
        {
            // Returns the raw JSON from native code without parsing it.
            return CallMethod<string>( "GetFailed" );
        }

        /// <summary>
        /// Remove all notifications logs
        /// </summary>
        public static void RemoveNotifications()
        {
            CallMethod( "RemoveLogs" );
        }
    }
}
