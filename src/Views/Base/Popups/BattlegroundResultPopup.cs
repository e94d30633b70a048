/*
 * Popup view bound to a BattlegroundResultPopupContext; its Type override identifies it as
 * PopupType.BattlegroundResultPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups
{
    public class BattlegroundResultPopup : Common.Popup<BattlegroundResultPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.BattlegroundResultPopup; }
        }
    }
}
