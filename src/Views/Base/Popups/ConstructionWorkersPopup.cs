/*
 * Popup view bound to a ConstructionWorkerPopupContext; its Type override identifies it as
 * PopupType.ConstructionWorkerPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups
{
    public class ConstructionWorkersPopup : Common.Popup<ConstructionWorkerPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.ConstructionWorkerPopup; }
        }
    }
}
