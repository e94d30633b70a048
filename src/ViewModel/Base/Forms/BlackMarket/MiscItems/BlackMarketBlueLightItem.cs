/*
 * View model for a black-market chest item. Refresh fills its display properties, and using the
 * item activates it on the server and, on success, opens the blue-light popup.
 */
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.BlackMarket.MiscItems
{
    public class BlackMarketBlueLightItem : BlackMarketItemBaseContext
    {
        public readonly IntProperty ChestType = new IntProperty();
        public readonly StringProperty Description = new StringProperty();
        protected override void Refresh(Model.Base.Gameplay.UserReadContext user)
        {
            Name.Set(BaseItem.Name);
            SetAmount(Count);
            // Subtracts a fixed offset from the item id, so an item id of 12003 gives a ChestType
            // of 3.
            ChestType.Set(BaseItem.Id - 12000);
            Description.SetLocalizedValue("items-blackMarketItem-bluelightChest-description");
        }

        protected override void UseItem()
        {
            // The popup opens only in the command's IfOk callback. Its state records that it came
            // from the black market and which item was used.
            new ActivateBlackMarketItemCmd(UserItemId, BaseItem.Id, false)
                .IfOk(cmd => AppViewModel.Popups.Open(PopupType.BlueLightPopup, GetNewItem()))
                .Execute();
        }

        private BlueLightPopupContext.State GetNewItem()
        {
            var state = new BlueLightPopupContext.State();
            state.FromBlackMarket = true;
            state.BlackMarketItemId = BaseItem.Id;
            return state;
        }
    }
}
