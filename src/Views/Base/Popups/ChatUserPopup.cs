/*
 * Popup view bound to a ChatUserContext; its Type override identifies it as
 * PopupType.ChatUserPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups
{
    public class ChatUserPopup : Common.Popup<ChatUserContext>
    {
        public override PopupType Type
        {
            get { return PopupType.ChatUserPopup; }
        }
    }
}
