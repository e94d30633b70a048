/*
 * Scene component whose public methods are called by native code by name with string arguments.
 * Each method logs the event and passes it to the matching public Action field when one is set; if
 * the field is null, the event is dropped after logging.
 */
using System;
using Assets.Dependencies.Logging;
using UnityEngine;

namespace Assets.Dependencies.Notifications
{
    public class NotificationsReceiver : MonoBehaviour
    {
        private static readonly ILog Log = LogManager.GetLogger( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType );

        /// <summary>
        /// PushNotifications.InitReceicer chains each of these events to its own static callbacks.
        /// </summary>
        public Action<string> OnTokenReceived;
        public Action<int> OnReceiveNotificationCount;
        public Action OnSupportSessionEnded;
        public Action<string> OnAlertToRateAppResult;
        public Action OnNotificationLoaded;

        public void OnTokenReceivedCallback(string token)
        {
            // A null or empty token is logged as a warning and never passed on.
            if (string.IsNullOrEmpty( token ))
            {
                Log.Warn( "Received token is null or empty! Stop processing." );
                return;
            }

            Log.InfoFormat( "Token received: {0}", token );
            if (OnTokenReceived != null)
                OnTokenReceived( token );
        }

        public void OnMessagesLoadedCallback()
        {
            Log.InfoFormat( "Notification loaded" );
            if (OnNotificationLoaded != null)
                OnNotificationLoaded();
        }

        /// <summary>
        /// Both count callbacks share ProcessNotificationCount, so subscribers cannot tell which
        /// one fired.
        /// </summary>
        public void didReceiveNotificationCount(string count)
        {
            ProcessNotificationCount( count );
        }

        public void didReceiveInAppNotificationCount(string count)
        {
            ProcessNotificationCount( count );
        }

        public void helpshiftSessionEnded()
        {
            Log.Info( "Helpshift session has ended" );

            if (OnSupportSessionEnded != null)
                OnSupportSessionEnded();
        }
        public void alertToRateAppAction(string message)
        {
            Log.InfoFormat( "Helpshift 'RateApp' alert close with [message={0}]", message );
            if (OnAlertToRateAppResult != null)
                OnAlertToRateAppResult( message );
        }
        #region Misc

        private void ProcessNotificationCount(string countString)
        {
            Log.InfoFormat( "Notification async count: {0}", countString);

            int count;
            // Text that is not an integer, such as "", is logged above but not passed on, while
            // "7" reaches subscribers as 7.
            if(OnReceiveNotificationCount != null && int.TryParse( countString , out count ))
                OnReceiveNotificationCount( count );
        }

        #endregion
    }
}
