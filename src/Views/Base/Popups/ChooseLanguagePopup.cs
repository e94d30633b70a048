/*
 * Popup view bound to a ChooseLanguageContext; its Type override identifies it as
 * PopupType.ChooseLanguagePopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups
{
    public class ChooseLanguagePopup : Common.Popup<ChooseLanguageContext>
    {
        public override PopupType Type
        {
            get { return PopupType.ChooseLanguagePopup; }
        }
    }
}
