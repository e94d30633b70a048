/*
 * Shared logic for payment commands. A subclass builds the request and calls Init. The reply
 * (Output) carries an updated account and one validation result per purchase. This class credits
 * the gold from successful purchases, shows gold or blue-light notifications and tracks each
 * purchase. PreEdit stores a first-deposit quest bonus in AdditionalBonus, which
 * EditOnFullUserRefresh reads, so PreEdit must run first. Edit applies the returned account and
 * then runs that same refresh path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Json;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.Model.Base.Network.GameServer.Utils;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Model.Base.Common.Errors;
using Assets.Dependencies.Payments;
using Assets.Dependencies.Advertising.AdWords;

namespace Assets.Model.Base.Gameplay.Payments {
  public abstract class BasePayCmd<TIn> : UserEditCmd<TIn, BasePayCmd<TIn>.Output> {
    protected readonly List<Purchase> Purchases;
    /// <summary>
    /// Gold from unfinished first-deposit quests whose discount pack is among these purchases;
    /// recomputed in each PreEdit.
    /// </summary>
    protected long AdditionalBonus;

    protected BasePayCmd(List<Purchase> purchases) {
      EventCategory = EventCategory.Bank;
      Purchases = purchases;
    }

    public class Output {
      [JsonAttribute("a")]
      public UserAccount Account;
      [JsonAttribute("r")]
      public PurchaseValidationResult[] Results;
    }

    protected override void PreEdit(UserEditContext user, TIn input) {
      base.PreEdit(user, input);

      AdditionalBonus = GetAggressivePacksBonus(user);
    }

    protected override void Edit(UserEditContext user, TIn input, Output output) {
      user.Resources.UpdateAccount(output.Account);
      EditOnFullUserRefresh(user, input, output);
    }

    protected override void EditOnFullUserRefresh(UserEditContext user, TIn input, Output output) {
      // Starts from the quest bonus, e.g. bonus 30 plus successful packs worth 100+20 and 50+0
      // gives 200.
      var purchaseGold = AdditionalBonus;
      var blueLightBonus = 0D;
      var hasBlueLight = user.Bluelight.GetActive() != null;
      for (var i = 0; i < Purchases.Count; i++) {
        // Results is read by position, so it needs an entry for every purchase, in the same order
        // as Purchases.
        if (output.Results[i] == PurchaseValidationResult.Success) {
          var purchase = Purchases[i];
          var purchseGoldMount = GetBlackMoneyCountByProduct(purchase);
          purchaseGold += purchseGoldMount;
          if (hasBlueLight) {
            blueLightBonus += GetBlueLightPointsPerPurchase(user, purchase.ProductId);
          }
          // purchase is declared inside the loop body, so each queued callback reports its own
          // product id.
          AppModel.MainThread.DispatchOrEnqueue("AdWords.ReportPurchase", () => {
            AdWords.ReportPurchase(purchase.ProductId);
          });
          AppModel.Social.Facebook.TrackingManager.LogPurchase(user.RawSocialData.SocialId, purchase.ProductId, purchseGoldMount);
        }
      }

      // The blue-light notification wins and also carries the gold total; the plain gold notice
      // appears only when no blue-light points were earned.
      if (blueLightBonus > 0) {
        user.Notifications.BlueLightAdded((int)purchaseGold, blueLightBonus);
      } else if (purchaseGold > 0) {
        user.Notifications.GoldMoneyAdded((int)purchaseGold);
      }
    }

    /// <summary>
    /// Returns 0 when the catalogue is not loaded or lacks the product; otherwise converts the
    /// product's price Amount into points.
    /// </summary>
    private double GetBlueLightPointsPerPurchase(UserReadContext user, string productId) {
      if (AppModel.Payments.Products == null) {
        return 0D;
      }
      var product = AppModel.Payments.Products.FirstOrDefault(p => p.ProductId.Equals(productId));
      if (product == null) {
        return 0D;
      }
      return user.Bluelight.GetPointByPrice(product.Amount);
    }
	
    protected override void HandleError(FaultDto faultDto) {
      var globalEvent = new GlobalEventGameCmdError();
      globalEvent.Command = this;
      globalEvent.Message = AppModel.Errors.GetMessage(faultDto, ErrorSource.GameCommand);
      globalEvent.Buttons = ErrorDialogResult.Relogin;
      // Whichever button the player picks, login is restarted.
      globalEvent.ResultProcessingAction = result =>
      {
        AppViewModel.Login.RequestRestart();
      }; 
      StaticEvent.DispatchEnqueue(globalEvent);
    }

    /// <summary>
    /// Adds bonus gold for each unfinished first-deposit quest whose OS-specific discount pack
    /// matches a purchased product id, ignoring case; the double total is truncated to long.
    /// </summary>
    private long GetAggressivePacksBonus(UserReadContext user) {
      var list = user.Quests.GetFirstDepositStates();
      if (list.Count == 0) {
        return 0;
      }

      var bonus = 0D;
      foreach (var state in list) {
        if (state.StateId == QuestStateId.Completed) continue;
        var firstDeposit = user.Quests[state.QuestId];
        if (firstDeposit == null) continue;
        var discount = AppModel.Payments.GetDiscountPackByOs(firstDeposit.DepositDiscounts);
        if (discount == null) continue;
        if (!Purchases.Exists(p => string.Compare(p.ProductId, discount.ProductId, StringComparison.OrdinalIgnoreCase) == 0)) continue;

        var quest = user.Quests.GetBonuses(firstDeposit, state);
        if (quest.Resources != null) {
          bonus += quest.Resources.GoldMoney;
        }
      }
      return (long)bonus;
    }

    /// <summary>
    /// Catalogue gold plus bonus gold, e.g. 100 + 20 = 120; 0 for an unknown product.
    /// </summary>
    private static long GetBlackMoneyCountByProduct(Purchase purchase) {
      var bonus = 0L;
      var product = AppModel.Payments.Products.FirstOrDefault(p => p.ProductId == purchase.ProductId);
      if (product != null) {
        bonus += product.GoldMoney + product.GoldMoneyBonus;
      }
      return bonus;
    }
  }
}
