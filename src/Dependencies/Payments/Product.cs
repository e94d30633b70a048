using Json;
using UnityEngine;

namespace Assets.Dependencies.Payments
{
    public class Product
    {
        private const double MicroUnitsDivider = 1000000;

        [Json("i")]
        public string Sku;
        [Json("tp")]
        public string Type;
        [Json("p")]
        public string Price;
        [Json("fp")]
        public string FormatedPrice;
        [Json("t")]
        public string Title;
        [Json("d")]
        public string Description;

        public Product(AndroidJavaObject java)
        {
            Type = java.Call<string>("getType");
            Sku = java.Call<string>("getSku");
            FormatedPrice = java.Call<string>("getPrice");

            var priceAmountStr = java.Call<string>("getPriceAmount");
            long priceAmount;
            if (long.TryParse(priceAmountStr, out priceAmount))
            {
                var curencyStr = java.Call<string>("getPriceCurrencyCode");

                var priceCurrencyCode = curencyStr.Equals("JPY") ? "円" : curencyStr;
                Price = string.Format("{0:N2} {1}", priceAmount / MicroUnitsDivider, priceCurrencyCode);
            }
            else
            {
                Price = FormatedPrice;
            }

            Title = java.Call<string>("getTitle");
            Description = java.Call<string>("getDescription");
        }

        public override string ToString()
        {
            return string.Format("SkuDetails: type = {0}, SKU = {1}, title = {2}, price = {3}, description = {4}", Type, Sku, Title, Price, Description);
        }
    }
}
