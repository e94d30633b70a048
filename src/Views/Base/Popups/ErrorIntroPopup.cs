/*
 * Popup view bound to an ErrorIntroPopupContext; its Type override identifies it as
 * PopupType.ErrorIntroPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups
{
    public class ErrorIntroPopup : Common.Popup<ErrorIntroPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.ErrorIntroPopup; }
        }
    }
}
