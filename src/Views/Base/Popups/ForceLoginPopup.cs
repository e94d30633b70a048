/*
 * Popup view bound to a ForceLoginPopupContenxt; its Type override identifies it as
 * PopupType.ForceLoginPopup.
 */
using Assets.Dependencies.Logging;
using Assets.ViewModel.Base;

namespace Assets.Views.Base.Popups
{
    public class ForceLoginPopup : Common.Popup<ForceLoginPopupContenxt>
    {
        public override PopupType Type
        {
            get { return PopupType.ForceLoginPopup; }
        }
    }
}
