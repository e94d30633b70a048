/*
 * Apple payment command: sends the receipt, an optional bundle name and one DTO per purchase under
 * "MakeApplePayment", and lets BasePayCmd credit the results.
 */
namespace Assets.Model.Base.Gameplay.Payments {
  using System.Collections.Generic;
  using System.Linq;
  using Json;
  using Assets.Dependencies.Payments;

  public class PayAppleCmd : BasePayCmd<PayAppleCmd.Input> {
    public PayAppleCmd(List<Purchase> purchases, string receipt, string bundleName = null) : base(purchases) {
      var cmd = "MakeApplePayment";
      // Purchases is the list the base stored. ToList keeps its order, so the results BasePayCmd
      // reads by index line up with it. OrderId is sent as TransactionId and PurchaseTime as
      // PurchaseDate.
      var input = new Input {
        BundleName = bundleName,
        ReceiptData = receipt,
        Purchases = Purchases.Select(p => new ApplePurchaseDto {
          ProductId = p.ProductId,
          TransactionId = p.OrderId,
          DeveloperPayload = p.DeveloperPayload,
          PurchaseDate = p.PurchaseTime,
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
      public List<ApplePurchaseDto> Purchases;
      [JsonAttribute("d")]
      public string ReceiptData;
    }

    public class ApplePurchaseDto {
      [JsonAttribute("p")]
      public string ProductId;
      [JsonAttribute("t")]
      public string TransactionId;
      [JsonAttribute("dp")]
      public string DeveloperPayload;
      [JsonAttribute("pd")]
      public long PurchaseDate;
      [JsonAttribute("a")]
      public string PriceAmount;
      [JsonAttribute("c")]
      public string PriceCurrencyCode;
    }
  }
}
