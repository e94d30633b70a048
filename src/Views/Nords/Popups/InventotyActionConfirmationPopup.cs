/*
 * Popup view over InventoryActionConfirmationPopupContext; its only own member reports
 * PopupType.InventoryActionConfirmationPopup as its type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Nords.Popups;
using Assets.Views.Base.Common;

namespace Assets.Views.Nords.Popups
{
    internal class InventotyActionConfirmationPopup : Popup<InventoryActionConfirmationPopupContext>
    {
        public override PopupType Type { get { return PopupType.InventoryActionConfirmationPopup; } }
    }
}
