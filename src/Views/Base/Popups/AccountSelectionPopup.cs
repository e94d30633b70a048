/*
 * Popup view bound to an AccountSelectionContext; its Type override identifies it as
 * PopupType.AccountSelectionPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups
{
    public class AccountSelectionPopup : Common.Popup<AccountSelectionContext>
    {
        public override PopupType Type
        {
            get { return PopupType.AccountSelectionPopup; }
        }
    }
}
