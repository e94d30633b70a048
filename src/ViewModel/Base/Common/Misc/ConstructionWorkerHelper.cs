/*
 * Starts the purchase of a construction worker. Regular workers go through a purchase confirmation
 * priced in resources. Additional workers come from black market items, which are activated at
 * once when owned and bought through a confirmation otherwise. Commands run either directly or
 * from the confirmation popup's callback.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Common.Misc
{
    public static class ConstructionWorkerHelper
    {
        /// <summary>
        /// A regular worker is bought for resources after a confirmation. An additional worker
        /// comes from a black market item: one the user owns is used, otherwise the item is
        /// bought and used after a confirmation. An item type of -1 takes the first additional
        /// worker item.
        /// </summary>
        public static void BuyAndUseWorker(bool isAdditionalWorker, int blackMarketItemTypeId = -1)
        {
            // The user context is disposed when the method returns. Prices are computed before
            // that, and the popup callbacks build their commands without using the context.
            using (var user = Model.Base.AppModel.ReadUserOrUseCurrent())
            {
                if (!isAdditionalWorker)
                {
                    // The price depends on how many workers the user already has.
                    var price = StaticData.Current.ConstructionData.GetWorkerNextPrice(user.ConstructionData.ConstructionWorkersCount);
                    AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, PurchaseConfirmationContext.State.MakePurchaseConfirmation(
                        price, () => new Model.Base.Gameplay.Shop.Commands.BuyConstructionWorkerCmd().Execute()));
                    return;
                }

                var typeId = blackMarketItemTypeId;
                if (typeId < 0)
                {
                    // When no additional worker items are defined, the call does nothing.
                    if (StaticData.Current.BlackMarketData.AdditionalWorkersIds.Count == 0)
                        return;
                    typeId = StaticData.Current.BlackMarketData.AdditionalWorkersIds[0];
                }

                // An owned item is activated straight away, without a confirmation.
                if (user.BlackMarket.GetItemsCount(typeId) > 0)
                {
                    new Model.Base.Gameplay.Shop.BlackMarket.Commands.ActivateBlackMarketItemCmd(typeId).Execute();
                    return;
                }

                var item = StaticData.Current.BlackMarketData.GetType(typeId);
                // A type id missing from the static data ends the call without opening a popup.
                if (item == null)
                    return;
                AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, PurchaseConfirmationContext.State.MakePurchaseConfirmation(
                    item.GetPrice(user), () => new Model.Base.Gameplay.Shop.BlackMarket.Commands.BuyBlackMarketItemCmd(typeId, true, 1).Execute()));
            }
        }

        /// <summary>
        /// Sums the owned counts over every additional worker type and returns true when any of
        /// them is owned.
        /// </summary>
        private static bool HaveAdditionalWorkerItems(UserReadContext user)
        {
            var countOfAddiditionalWorkerItems = 0;
            foreach(var id in StaticData.Current.BlackMarketData.AdditionalWorkersIds)
                countOfAddiditionalWorkerItems += user.BlackMarket.GetItemsCount(id);
            return countOfAddiditionalWorkerItems > 0;
        }
    }
}
