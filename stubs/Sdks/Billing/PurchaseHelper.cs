// Stands in for the native billing helper com.braredex.billing.PurchaseHelper that PaymentsPlugin
// reaches through AndroidJavaClass (the Java class is named the same). No store takes money here:
// every purchase is answered unpaid at once, through the receiver's OnPurchaseFailed with the code
// the receiver reads as "billing unavailable", as the device answers when billing is missing.
// Loading the store fails the same way.
using UnityEngine;

namespace com.braredex.billing
{
    public static class PurchaseHelper
    {
        private const string Unavailable = "{\"c\":3,\"m\":\"Billing is not available\"}";

        private static string _receiverName;

        /// <summary>
        /// receiverName is the GameObject whose receiver gets the answers.
        /// </summary>
        public static void Init(string receiverName)
        {
            _receiverName = receiverName;
        }

        public static bool CanMakePurchases()
        {
            return true;
        }

        public static void LoadStore(string productIdentifiers)
        {
            Answer("OnInventoryLoadFailed");
        }

        public static void PurchaseItem(string productId, string payload)
        {
            Answer("OnPurchaseFailed");
        }

        /// <summary>
        /// Calls the method on the receiver's components, as the device's UnitySendMessage does.
        /// </summary>
        private static void Answer(string message)
        {
            var receiver = _receiverName == null ? null : GameObject.Find(_receiverName);
            if (receiver == null)
            {
                return;
            }
            foreach (var component in receiver.GetComponents<MonoBehaviour>())
            {
                var method = component.GetType().GetMethod(message, new[] { typeof(string) });
                if (method != null)
                {
                    method.Invoke(component, new object[] { Unavailable });
                }
            }
        }
    }
}
