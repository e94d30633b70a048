/*
 * Popup view bound to an AppRatePopupContext; its Type override identifies it as
 * PopupType.AppRatePopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups
{
    public class AppRatePopup : Common.Popup<AppRatePopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.AppRatePopup; }
        }
    }
}
