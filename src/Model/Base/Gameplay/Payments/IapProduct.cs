/*
 * Catalogue entry for one purchasable product, read from short JSON keys; BasePayCmd matches
 * purchases by ProductId, credits GoldMoney plus GoldMoneyBonus and turns Amount into blue-light
 * points.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Payments {
  public class IapProduct {
    [JsonAttribute("n")] // ReferenceName
    public string ReferenceName;
    [JsonAttribute("i")] // ProductId
    public string ProductId;
    [JsonAttribute("g")] // GoldMoney
    public long GoldMoney;
    [JsonAttribute("b")] // GoldMoneyBonus
    public long GoldMoneyBonus;
    [JsonAttribute("a")] // Amount
    public double Amount;
    [JsonAttribute("h")] // IsHidden
    public bool IsHidden;
    [JsonAttribute("p")] // PurchaseTier
    public int PurchaseTier;
    [JsonAttribute("e")] // Economy
    public int Economy;
    [JsonAttribute("bo")] // IsBestOffer
    public bool IsBestOffer;
    [JsonAttribute("po")] // IsPopularOffer
    public bool IsPopularOffer;
    /// <summary>
    /// Not serialized, so it keeps its default unless code assigns it.
    /// </summary>
    [JsonSkipAttribute]
    public string Price;
  }
}
