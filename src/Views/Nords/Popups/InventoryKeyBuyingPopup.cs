/*
 * Popup view over InventoryKeyBuyingPopupContext; its only own member reports
 * PopupType.InventoryKeyBuyingPopup as its type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Nords.Popups;
using Assets.Views.Base.Common;

namespace Assets.Views.Nords.Popups
{
    internal class InventoryKeyBuyingPopup : Popup<InventoryKeyBuyingPopupContext>
    {
       public override PopupType Type { get { return PopupType.InventoryKeyBuyingPopup; } }
    }
}
