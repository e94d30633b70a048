/*
 * Sets up Adjust once by creating a persistent GameObject named "Adjust" that carries the SDK's
 * Adjust component. It then forwards event tokens to the SDK. If Init has not run, it logs a
 * warning instead of tracking, and it logs any exception the SDK throws.
 */
using System;
using System.Reflection;
using Assets.Dependencies.Logging;
using UnityEngine;

namespace Assets.Dependencies.Advertising.Adjust {
    public static class AdjustPlugin {
        private const string AdjustReceiverName = "Adjust";
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private static bool _isInited;

        public static void Init() {
            // Repeated calls return early, so at most one receiver object is created.
            if (_isInited)
                return;

            InitReceiver();

            _isInited = true;
        }

        public static void TrackEvent(string eventToken) {

            if (!_isInited) {
                Log.Warn("AdjustPlugin isn't inited. Event was not tracked");
                return;
            }

            Log.Info(string.Format("Track Adjust event: {0}", eventToken));
            try {
                var adjustEvent = new com.adjust.sdk.AdjustEvent(eventToken);
				com.adjust.sdk.Adjust.trackEvent(adjustEvent);
			} catch (Exception ex) {
				Log.Error(ex);
			}
        }


        private static void InitReceiver() {
            var receiverObject = new GameObject(AdjustReceiverName);
            // Keeps the receiver and its component alive across scene loads.
            UnityEngine.Object.DontDestroyOnLoad(receiverObject);
            receiverObject.AddComponent<com.adjust.sdk.Adjust>();
        }
    }
}
