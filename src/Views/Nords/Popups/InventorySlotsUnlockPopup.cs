/*
 * Popup view over InventorySlotsUnlockPopupContext; its only own member reports
 * PopupType.InventorySlotsUnlockPopup as its type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Nords.Popups;
using Assets.Views.Base.Common;

namespace Assets.Views.Nords.Popups
{
    internal class InventorySlotsUnlockPopup : Popup<InventorySlotsUnlockPopupContext>
    {
       public override PopupType Type { get { return PopupType.InventorySlotsUnlockPopup; } }
    }
}
