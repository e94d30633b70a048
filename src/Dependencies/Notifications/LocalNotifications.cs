/*
 * Sends local-notification requests to a native Android helper class by static method name and
 * disposes each Java handle after use. Init passes that helper the application context.
 */
using UnityEngine;

namespace Assets.Dependencies.Notifications
{
    public static class LocalNotifications
    {
        private const string AndroidJavaClass = "com.braredex.notifications.NotificationsHelper";

        private static void CallMethod(string method, params object[] args)
        {
            using( var jc = new AndroidJavaClass( AndroidJavaClass ))
            {
                jc.CallStatic( method, args );
            }
        }

        private static T CallMethod<T>(string method, params object[] args)
        {
            using (var jc = new AndroidJavaClass( AndroidJavaClass ))
            {
                return jc.CallStatic<T>( method, args );
            }
        }

        public static void Clear()
        {
        }
        
        public static void Init()
        {
            // The activity and its context are reached through UnityPlayer.currentActivity, and
            // each nested using disposes its Java reference when the call returns.
            using( var unityActivity = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" ) )
            {
                using( var unityContext = unityActivity.GetStatic<AndroidJavaObject>( "currentActivity" ) )
                {
                    using ( var appContext = unityContext.Call<AndroidJavaObject>("getApplicationContext") )
                    {
                        CallMethod( "Initialization" , appContext);
                    }
                }
            }
        }

        public static void Schedule(int id, bool enableSound, string title, string message, int deltaSec, int typeid )
        {
            // The arguments go to native code unchanged and in this order; Cancel takes the same
            // id.
            CallMethod( "Schedule", id, enableSound, title, message, deltaSec, typeid );
        }

        public static void Cancel(int id)
        {
            CallMethod( "Cancel", id );
        }
    }
}
