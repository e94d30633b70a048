/*
 * Checks whether the user's resources cover a cost and, when they fall short, opens a
 * purchase-confirmation popup showing the shortfall. Both CheckAndOpen overloads and
 * CheckIfEnoungResources rely on GetMissingResources, which subtracts the user's raw resources
 * from a clone of the cost.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Common.Misc
{
    static class MiniBankHelper
    {
        public static bool CheckAndOpen(Resources cost)
        {
            // The user context is disposed only after the check and any popup opening have
            // finished.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                return CheckAndOpen(user, cost);
            }
        }
        
        public static bool CheckAndOpen(global::Assets.Model.Base.Gameplay.UserReadContext user, Resources cost)
        {
            var missingResources = GetMissingResources(user, cost);
            if (missingResources != null)
                Open(missingResources);
            // True means nothing is missing and no popup was opened.
            return missingResources == null;
        }

        public static void Open(Resources cost, BlackMarketPackType missingBlackMarketType = BlackMarketPackType.UpgradeBuilding, int missingBlackMarketItemCount = 0, int constructionBlocks = 0)
        {
            AppViewModel.Alerts.Open(PopupType.PurchaseConfirmationPopup,
                PurchaseConfirmationContext.State.MakeMissingResources(cost, missingBlackMarketType, missingBlackMarketItemCount, constructionBlocks));
        }

        public static Resources GetMissingResources(global::Assets.Model.Base.Gameplay.UserReadContext user, Resources cost)
        {
            // A null cost counts as affordable.
            if (cost == null)
                return null;
            var rawResources = user.Resources.Raw;
            var costCopy = cost.Clone();
            var missingResources = costCopy.Substract(rawResources);

            // There is a shortfall only if Money, Uranium, Titanite or GoldMoney ends up above
            // zero; otherwise null signals that the cost is covered.
            return (missingResources.Money > 0 || missingResources.Uranium > 0 || missingResources.Titanite > 0 || missingResources.GoldMoney > 0) ? missingResources : null;
        }

        public static bool CheckIfEnoungResources(global::Assets.Model.Base.Gameplay.UserReadContext user, Resources cost)
        {
            return GetMissingResources(user, cost) == null;
        }
    }
}
