/*
 * Popup holding an avatar-selection context, closed through OnClose.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Nords.Forms.SelectAvatar;

namespace Assets.ViewModel.Nords.Popups
{
    public class SelectAvatarPopupContext : PopupContextRefreshable
    {
        public readonly NordsSelectAvatarContext Context = new NordsSelectAvatarContext();
     
        public void OnClose()
        {
            Close(false);
        }
    }
}
