/*
 * Modal popup view for an ErrorPopupContext; Type reports PopupType.ErrorPopup and IsModal returns
 * true.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups
{
    public class ErrorPopup : Common.Popup<ErrorPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.ErrorPopup; }
        }

        public override bool IsModal
        {
            get { return true; }
        }
    }
}
