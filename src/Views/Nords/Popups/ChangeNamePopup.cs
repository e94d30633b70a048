/*
 * Popup view over ChangeNamePopupContext; its only own member reports PopupType.ChangeNamePopup as
 * its type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Nords.Popups;
using Assets.Views.Base.Common;

namespace Assets.Views.Nords.Popups
{
   internal class ChangeNamePopup : Popup<ChangeNamePopupContext>
    {
       public override PopupType Type { get { return PopupType.ChangeNamePopup; } }
    }
}
