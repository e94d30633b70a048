using Assets.Dependencies.Payments.Android;
using UnityEngine;

namespace Assets.Dependencies.Payments
{
    public static class PaymentsPlugin
    {
        private const string PurchasePluginReceiverName = "PurchasePluginReceiver";
        private const string PurchaseHelperJavaClass = "com.braredex.billing.PurchaseHelper";

        public static PaymentsReceiverBase Receiver { get; private set; }

        private static bool _isInited = false;

        private static void CallMethod(string method, params object[] args)
        {
            using (var pluginClass = new AndroidJavaClass(PurchaseHelperJavaClass))
            {
                pluginClass.CallStatic(method, args);
            }
        }

        private static T CallMethod<T>(string method, params object[] args)
        {
            T res;
            using (var pluginClass = new AndroidJavaClass(PurchaseHelperJavaClass))
            {
                res = pluginClass.CallStatic<T>(method, args);
            }
            return res;
        }

        public static void Init()
        {
            if (_isInited) return;

            InitReceiver();

            AndroidJNI.AttachCurrentThread();
            PaymentsPlugin.CallMethod("Init", PurchasePluginReceiverName);

            _isInited = true;
        }

        public static bool CanMakePurchases()
        {
            return PaymentsPlugin.CallMethod<bool>("CanMakePurchases");
        }

        public static void LoadStore(string[] productIdentifiers)
        {
            string identifiersStr = string.Join(";", productIdentifiers);
            PaymentsPlugin.CallMethod("LoadStore", identifiersStr);
        }

        public static void PurchaseItem(string productId, string payload)
        {
            PaymentsPlugin.CallMethod("PurchaseItem", productId, payload);
        }

        public static void ConsumeItem(string productId)
        {
            PaymentsPlugin.CallMethod("ConsumeItem", productId);
        }

        public static string GetReceipt()
        {
            Debug.Log("Payment plugin not support this platform.");
            return string.Empty;
        }

        private static void InitReceiver()
        {
            var go = new GameObject(PurchasePluginReceiverName);
            Object.DontDestroyOnLoad(go);
            var pluginReceiver = go.AddComponent<PaymentsAndroidReceiver>();
            if (pluginReceiver != null)
            {
                pluginReceiver.PurchaseHelperJavaClass = PurchaseHelperJavaClass;
                Receiver = pluginReceiver;
            }
        }
    }
}
