// Stands in for the device plug-in com.braredex.DeviceInfo that DeviceManager reaches through
// AndroidJavaClass (the Java class is named the same): one local test device (an Android phone,
// English, on Wi-Fi, notifications on, the game installed as BuildSettings.json's BundleIdentifier), answering the static calls DeviceManager makes. The
// advertising info (a fixed test advertising id, tracking not limited) and the install referrer
// (none) are answered at once through the receiver's OnAdvertisingInfoReceived /
// OnInstallInfoReceived, as the device's UnitySendMessage does.
using UnityEngine;

namespace com.braredex
{
    public static class DeviceInfo
    {
        private const string AdvertisingInfo = "{\"Id\":\"38400000-8cf0-11bd-b23e-10b96e40000d\",\"isLAT\":false}";

        public static void GetAdvertisingInfoAsync(string receiverName)
        {
            Answer(receiverName, "OnAdvertisingInfoReceived", AdvertisingInfo);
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
            foreach (var component in receiver.GetComponents<MonoBehaviour>())
            {
                var method = component.GetType().GetMethod(message, new[] { typeof(string) });
                if (method != null)
                {
                    method.Invoke(component, new object[] { value });
                }
            }
        }
    }
}
