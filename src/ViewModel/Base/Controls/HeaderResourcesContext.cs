/*
 * Feeds the header bar. On each normalized tick, Refresh copies the user's resources and skill
 * points into the shared ResourcesContext, sets the counts of the three upgrade packs, and
 * computes how full three stores are relative to their limits. RefreshFake fills the same context
 * with fixed sample numbers and no user data. Each enable collapses the extended panel.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Controls
{
    public class HeaderResourcesContext : RefreshableContext
    {
        public readonly ResourcesContext Resources = new ResourcesContext();

        public readonly DoubleProperty SteelFilled = new DoubleProperty();

        public readonly DoubleProperty GoldFilled = new DoubleProperty();

        public readonly DoubleProperty MeatFilled = new DoubleProperty();

        public readonly BoolProperty IsExtended = new BoolProperty();

        protected override void OnEnabled()
        {
            IsExtended.Set(false);
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Refresh runs only on normalized ticks, so these values update at that rate.
            Subscriber.EnableOnNormalized(user);
        }

        protected override void RefreshFake()
        {
           // Fixed sample amounts, passing zero where Refresh passes the skill points.
           Resources.Set(new Model.Base.Gameplay.Common.Resources(15123, 322341, 1234, 12, 0, 0, 0), string.Empty, null, 0);
        }

        protected override void Refresh(UserReadContext user)
        {
            Model.Base.Gameplay.Common.Resources res = user.Resources.Raw;
            Model.Base.Gameplay.Common.Resources resourcesLimit = user.Resources.ResourcesLimit;

            Resources.Set(res, string.Empty, null, user.Skills.Points);
            // The three pack calls differ only in pack type; each passes the user's item count for
            // that pack with the same flag and empty text.
            Resources.SetBlackMarketPack(BlackMarketPackType.UpgradeBuilding, 
                user.BlackMarket.GetPackItemsCount(BlackMarketPackType.UpgradeBuilding),
                true,
                string.Empty);

            Resources.SetBlackMarketPack(BlackMarketPackType.UpgradeTechnology1, 
                user.BlackMarket.GetPackItemsCount(BlackMarketPackType.UpgradeTechnology1),
                true,
                string.Empty);

            Resources.SetBlackMarketPack(BlackMarketPackType.UpgradeTechnology2, 
                user.BlackMarket.GetPackItemsCount(BlackMarketPackType.UpgradeTechnology2),
                true,
                string.Empty);

            // Each fill is the amount divided by that resource's limit. The bars read titanite,
            // uranium and money, in that order.
            SteelFilled.Set(res.Titanite / resourcesLimit.Titanite);
            GoldFilled.Set(res.Uranium / resourcesLimit.Uranium);
            MeatFilled.Set(res.Money / resourcesLimit.Money);
        }

        public void OnExtend()
        {
            IsExtended.Set(!IsExtended);
        }

        public void OnBank()
        {
            AppViewModel.Forms.Open(FormType.BankForm, null);
        }
    }
}
