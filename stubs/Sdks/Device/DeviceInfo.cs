// Stands in for the device plug-in com.braredex.DeviceInfo that DeviceManager reaches through
// AndroidJavaClass (the Java class is named the same): one local test device (an Android phone,
// English, on Wi-Fi, notifications on, the game installed as BuildSettings.json's BundleIdentifier),
// answering the static calls DeviceManager makes. The install referrer (none) is answered at once
// through the receiver's OnInstallInfoReceived; the advertising info (a fixed test advertising id,
// tracking not limited) through its OnAdvertisingInfoReceived a few seconds of game time later, as
// Google Play services answer the device, delivered in a frame as the device's UnitySendMessage does.
using UnityEngine;

namespace com.braredex
{
    public static class DeviceInfo
    {
        private const string AdvertisingInfo = "{\"Id\":\"38400000-8cf0-11bd-b23e-10b96e40000d\",\"isLAT\":false}";

        /// <summary>Game seconds until the advertising info comes.</summary>
        public const float AdvertisingInfoSeconds = 5;

        public static void GetAdvertisingInfoAsync(string receiverName)
        {
            var receiver = GameObject.Find(receiverName);
            if (receiver != null)
            {
                receiver.AddComponent<LaterAnswer>().At = Time.time + AdvertisingInfoSeconds;
            }
        }

        public static void RequestInstallInfo(string receiverName)
        {
            Answer(receiverName, "OnInstallInfoReceived", string.Empty);
        }

        public static string GetLocale() { return "en_US"; }
        public static string GetOsVersion() { return "10"; }
        public static string GetModelFullName() { return "Stand-in Phone"; }
        public static string GetDevice() { return "standin"; }
        public static string GetBundleName() { return "com.example.game"; }
        public static float GetXDPI() { return 320f; }
        public static float GetYDPI() { return 320f; }
        public static string GetInputUrl() { return null; }
        public static bool GetNotificationStatus() { return true; }
        /// <summary>NetworkState: 1, Wi-Fi.</summary>
        public static int GetNetworkState() { return 1; }
        public static string GetModelAndProduct() { return "Stand-in Phone standin"; }
        public static string GetApiLevel() { return "29"; }
        public static string GetIncrementalVersion() { return "1"; }
        public static string GetAndroidId() { return "0123456789abcdef"; }
        public static string GetVersionCode() { return "1"; }

        /// <summary>
        /// Calls the method on the receiver's components, as the device's UnitySendMessage does.
        /// </summary>
        private static void Answer(string receiverName, string message, string value)
        {
            var receiver = receiverName == null ? null : GameObject.Find(receiverName);
            if (receiver == null)
            {
                return;
            }
            Answer(receiver, message, value);
        }

        private static void Answer(GameObject receiver, string message, string value)
        {
            foreach (var component in receiver.GetComponents<MonoBehaviour>())
            {
                var method = component.GetType().GetMethod(message, new[] { typeof(string) });
                if (method != null)
                {
                    method.Invoke(component, new object[] { value });
                }
            }
        }

        /// <summary>Delivers the advertising info to the receiver object it sits on, in the first frame at or after At.</summary>
        public class LaterAnswer : MonoBehaviour
        {
            public float At;

            private void Update()
            {
                if (Time.time < At)
                {
                    return;
                }
                Destroy(this);
                Answer(gameObject, "OnAdvertisingInfoReceived", AdvertisingInfo);
            }
        }
    }
}
