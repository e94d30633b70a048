/*
 * Popup view bound to a ConfirmAccountPopupContext; its Type override identifies it as
 * PopupType.ConfirmFacebookAccountPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups
{
    public class ConfirmFacebookAccountPopup : Common.Popup<ConfirmAccountPopupContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.ConfirmFacebookAccountPopup;
            }
        }
    }
}
