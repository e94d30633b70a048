/*
 * Backs a Black Market sector teleport item. Refresh shows the count, the name, and an icon and
 * description chosen by whether the teleport is directed. Buying goes through the base
 * confirmation popup and a buy command. Using a random teleport checks availability and the time
 * limit before opening the teleport action popup; other teleports open the info popup.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.BlackMarket.Teleport
{
    public class BlackMarketTeleportItemContext : BlackMarketItemBaseContext
    {
        public readonly IntProperty IconIndex = new IntProperty();
        public readonly StringProperty DescriptionText = new StringProperty();

        protected virtual void SetParameters(UserReadContext user)
        {
            Name.Set(BaseItem.Name);

            // A null result returns early and leaves the icon and description unchanged. Otherwise
            // false gives icon 0 and true gives icon 1.
            var isDirectedTeleport = BlackMarketItemHelper.GetTeleportType(BaseItem.SectorTeleportData);
            if(!isDirectedTeleport.HasValue)
            {
                return;
            }

            IconIndex.Set(!isDirectedTeleport.Value ? 0 : 1);
            DescriptionText.Set(TeleportHelper.GetTeleportItemDescriptionText(isDirectedTeleport.Value));
        }

        protected override void Refresh(UserReadContext user)
        {
            SetAmount(Count);
            SetParameters(user);
        }

        protected override void BuyItem()
        {
            OpenBuyingConfirmationPopup(this.ExcecuteBuyCommand);
        }

        private void ExcecuteBuyCommand()
        {
            // Buys one item without activating it, and without the BlockUi wrapper the boost item
            // uses.
            new BuyBlackMarketItemCmd(BaseItem.Id, false, 1).Execute();
        }

        protected override void UseItem()
        {
            if(BaseItem == null || BaseItem.SectorTeleportData == null)
            {
                return;
            }

            // Only random teleports go through the two checks. Both checks read the same snapshot,
            // which closes before the popup opens.
            if(BaseItem.SectorTeleportData.Random)
            {
                using(var read = AppModel.ReadUser())
                {
                    if(!TeleportHelper.CheckTeleportationAvailability(read))
                    {
                        return;
                    }

                    if(!TeleportHelper.CheckTeleportTimeLimitAvailability(read, false))
                    {
                        return;
                    }
                }
                AppViewModel.Popups.Open(PopupType.TeleportActionPopup, new TeleportActionPopupContext.State
                {
                    Note = null,
                    IsDirectTeleport = false
                });
                return;
            }
            // Non-random teleports open the info popup with no state.
            AppViewModel.Popups.Open(PopupType.TeleportInfoPopup, null);
        }
    }
}
