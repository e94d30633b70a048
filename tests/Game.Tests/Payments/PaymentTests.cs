using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Payments;
using Xunit;

namespace Game.Tests.Payments
{
    /// <summary>
    /// J50: a gold purchase goes to the store's billing helper, which answers unpaid; the
    /// payments manager is free again and the player gets no gold.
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
            });
        }
    }
}
