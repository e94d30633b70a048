/*
 * Displays a black market pack item with its item count, its name and an icon index mapped from
 * the pack type by BlackMarketItemHelper.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Messages;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Network.GameServer;
using static Assets.ViewModel.Base.AppViewModel;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Nords.Popups;

namespace Assets.ViewModel.Nords.Forms.BlackMarket.Misc
{
    public class BlackMarketUpgradeItemContext : BlackMarketItemBaseContext
    {
        public readonly IntProperty IconIndex = new IntProperty();

        protected override void Refresh(UserReadContext user)
        {
            Amount.Set(BaseItem.PackData.ItemCount);
            Name.Set(BaseItem.Name.Value);
            IconIndex.Set((int)BlackMarketItemHelper.GetBlackMarketPackIconType(BaseItem.PackData.Type));
        }

        /// <summary>
        /// Opens an OK message box with localized text saying the item is applied right after
        /// buying.
        /// </summary>
        static private void HandleHeroAttentions(IGameCmd cmd)
        {
            Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-formBlackMarket_itemWillBeAppliedRightAfterBuying"), DialogResult.Ok);
        }
    }

}
