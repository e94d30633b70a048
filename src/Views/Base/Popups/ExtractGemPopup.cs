/*
 * Popup view bound to an ExtractGemPopupContext; its Type override identifies it as
 * PopupType.ExtractGemPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups
{
    public class ExtractGemPopup : Common.Popup<ExtractGemPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.ExtractGemPopup; }
        }
    }
}
