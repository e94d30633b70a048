/*
 * Popup view over NordsConstructionAvailabilityContext; its only own member reports
 * PopupType.ConstructionAvailabilityPopup as its type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Nords.Popups;
using Assets.Views.Base.Common;

namespace Assets.Views.Nords.Popups
{
    internal class NordsConstructionAvailabilityPopup : Popup<NordsConstructionAvailabilityContext>
    {
        public override PopupType Type { get { return PopupType.ConstructionAvailabilityPopup; } }
    }
}
