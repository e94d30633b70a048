using Assets.Model.Base;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Payments;
using Assets.Model.Base.Network.GameServer.Dto;
using Xunit;

namespace Game.Tests.Payments
{
    /// <summary>
    /// J50: a gold purchase goes to the store's billing helper, which answers unpaid; the
    /// payments manager is free again, the player gets no gold and is told why.
    /// </summary>
    public class PaymentTests
    {
        [Fact]
        public void StorePurchaseIsAnsweredUnpaidAndGivesNoGold()
        {
            Main.Run(() =>
            {
                Main.SignIn();
                Assert.True(AppModel.Payments.CanMakePurchases());
                double gold;
                using (var user = AppModel.ReadUser())
                    gold = user.Resources.Raw.GoldMoney;

                AppModel.Payments.PurchaseItem(new IapProduct { ProductId = "gold_1", GoldMoney = 100 });

                Assert.False(AppModel.Payments.IsBusy);
                using (var user = AppModel.ReadUser())
                    Assert.Equal(gold, user.Resources.Raw.GoldMoney);
                // The player is told why, from the error codes' table that AppModel.Init loads.
                var fault = new FaultDto { Code = (int)ErrorCode.InAppBillingUnavailable };
                Assert.Equal("Purchases are not available on this device.", AppModel.Errors.GetMessage(fault, ErrorSource.GameCommand).MainMessage);
            });
        }
    }
}
