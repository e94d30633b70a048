/*
 * Popup view bound to an ActivateGemPopupContext; its Type override identifies it as
 * PopupType.ActivateGemPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups
{
    public class ActivateGemPopup: Common.Popup<ActivateGemPopupContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.ActivateGemPopup;
            }
        }
    }
}
