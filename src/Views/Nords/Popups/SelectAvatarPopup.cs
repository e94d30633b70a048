/*
 * Popup view over SelectAvatarPopupContext; its only own member reports
 * PopupType.SelectAvatarPopup as its type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Nords.Popups;
using Assets.Views.Base.Common;

namespace Assets.Views.Nords.Popups
{
    internal class SelectAvatarPopup : Popup<SelectAvatarPopupContext>
    {
        public override PopupType Type { get { return PopupType.SelectAvatarPopup; } }
    }
}
