/*
 * Internal modal popup view for a BlueLightPopupContext; Type reports PopupType.BlueLightPopup and
 * IsModal returns true.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups
{
    internal class BlueLightPopup : Common.Popup<BlueLightPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.BlueLightPopup; }
        }

        public override bool IsModal
        {
            get
            {
                return true;
            }
        }
    }
}
