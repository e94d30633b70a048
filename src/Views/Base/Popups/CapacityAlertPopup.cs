/*
 * Popup view bound to a CapacityAlertPopupContext; its Type override identifies it as
 * PopupType.CapacityAlertPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups
{
    public class CapacityAlertPopup: Common.Popup<CapacityAlertPopupContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.CapacityAlertPopup;
            }
        }
    }
}
