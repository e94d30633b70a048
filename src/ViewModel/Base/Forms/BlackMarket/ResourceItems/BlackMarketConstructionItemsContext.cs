/*
 * Buying a construction item opens a purchase confirmation. Confirming sends a one-unit purchase
 * command, marks the context dirty as the command starts, and shows an informational message box
 * once it succeeds.
 */
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Common.Localization;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems
{
    public class BlackMarketConstructionItemsContext : BlackMarketResourcesItemsContext
    {
        #region Buying and using

        protected override void BuyAndUseItem()
        {
            OpenBuyingConfirmationPopup(() => new BuyBlackMarketItemCmd(BaseItem.Id, true, 1)

                .IfStarting(cmd => MarkAsDirty())

                .IfOk(cmd =>
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-blackMarket-constructionItems-afterBuyingMessage"), DialogResult.Ok);
                })

                .Execute());
        }

        #endregion
    }
}
