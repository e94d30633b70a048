using Json;
using UnityEngine;

namespace Assets.Dependencies.Payments
{
    public class Purchase
    {
        [Json("productId")]
        public string ProductId;
        [Json("orderId")]
        public string OrderId;
        [Json("developerPayload")]
        public string DeveloperPayload;
        [Json("purchaseTime")]
        public long PurchaseTime;
        [Json("a")]
        public string PriceAmount;
        [Json("c")]
        public string PriceCurrencyCode;
        [Json("packageName")]
        public string PackageName;
        [Json("purchaseState")]
        public int PurchaseState;
        [Json("token")]
        public string Token;
        [Json("originalJson")]
        public string OriginalJson;
        [Json("signature")]
        public string Signature;

        public static Purchase FromAndroidJavaObject(AndroidJavaObject javaObject)
        {
            var rawJson = javaObject.Call<string>("getOriginalJson");
            Purchase purchase = null;
            if (!string.IsNullOrEmpty(rawJson))
            {
                purchase = JsonMain.FromJsonStr<Purchase>(rawJson);
            }
            if (purchase != null)
            {
                purchase.OriginalJson = rawJson;
                purchase.Signature = javaObject.Call<string>("getSignature");
            }
            return purchase;
        }

        public override string ToString()
        {
            return string.Format("Purchase [Sku={0}] [Json={1}] [Signature={2}]", ProductId, OriginalJson, Signature);
        }
    }
}
