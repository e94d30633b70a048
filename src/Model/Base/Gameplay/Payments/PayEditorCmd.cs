/*
 * Payment that puts the product id into a one-item purchase list so BasePayCmd credits it, while
 * the "MakeEditorPayment" request carries only that id.
 */
namespace Assets.Model.Base.Gameplay.Payments {
  using System.Collections.Generic;
  using Json;
  using Assets.Dependencies.Payments;

  public class PayEditorCmd : BasePayCmd<PayEditorCmd.Input> {
    public PayEditorCmd(string productId) : base(new List<Purchase>() { new Purchase() { ProductId = productId } }) {
      var cmd = "MakeEditorPayment";
      var input = new Input {
        ProductId = productId
      };                       
      Init(cmd, input);
    }

    public class Input {
      [JsonAttribute("p")]
      public string ProductId;
    }
  }
}
