/*
 * Popup view bound to a ProlongationPopupContext; its Type override identifies it as
 * PopupType.EffectProlongationPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups
{
    public class EffectProlongationPopup : Common.Popup<ProlongationPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.EffectProlongationPopup; }
        }
    }
}
