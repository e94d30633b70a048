/*
 * Google payment command: sends each purchase's original JSON, its signature, price and currency
 * under "MakeGooglePayment", and leaves crediting to BasePayCmd.
 */
namespace Assets.Model.Base.Gameplay.Payments {
  using System.Collections.Generic;
  using System.Linq;
  using Json;
  using Assets.Dependencies.Payments;

  public class PayGoogleCmd : BasePayCmd<PayGoogleCmd.Input> {
    public PayGoogleCmd(List<Purchase> purchases, string bundleName = null) : base(purchases) {                       
      var cmd = "MakeGooglePayment";                       
      var input = new Input {
        BundleName = bundleName,
        Purchases = purchases.Select(p => new GooglePurchaseDto {
          PurchaseData = p.OriginalJson,
          PurchaseDataSignature = p.Signature,
          PriceAmount = p.PriceAmount,
          PriceCurrencyCode = p.PriceCurrencyCode
        }).ToList()
      };
      Init(cmd, input);
    }

    public class Input {
      [JsonAttribute("a")]
      public string BundleName;
      [JsonAttribute("p")]
      public List<GooglePurchaseDto> Purchases;
    }

    public class GooglePurchaseDto {
      [JsonAttribute("d")]
      public string PurchaseData;
      [JsonAttribute("s")]
      public string PurchaseDataSignature;
      [JsonAttribute("a")]
      public string PriceAmount;
      [JsonAttribute("c")]
      public string PriceCurrencyCode;
    }
  }
}
