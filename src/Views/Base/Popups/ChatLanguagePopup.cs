/*
 * Popup view bound to a ChatLanguagePopupContext; its Type override identifies it as
 * PopupType.ChatLanguagePopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups
{
    public class ChatLanguagePopup : Common.Popup<ChatLanguagePopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.ChatLanguagePopup; }
        }
    }
}
