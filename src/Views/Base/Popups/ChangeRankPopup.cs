/*
 * Popup view bound to a ChangeRankContext; its Type override identifies it as
 * PopupType.ChangeRankPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups
{
    public class ChangeRankPopup : Common.Popup<ChangeRankContext>
    {
        public override PopupType Type
        {
            get { return PopupType.ChangeRankPopup; }
        }
    }
}
