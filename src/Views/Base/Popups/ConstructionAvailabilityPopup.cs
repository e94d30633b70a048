/*
 * Popup view bound to a ConstructionAvailabilityContext; its Type override identifies it as
 * PopupType.ConstructionAvailabilityPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups
{
    public class ConstructionAvailabilityPopup : Common.Popup<ConstructionAvailabilityContext>
    {
        public override PopupType Type
        {
            get { return PopupType.ConstructionAvailabilityPopup; }
        }
    }
}
