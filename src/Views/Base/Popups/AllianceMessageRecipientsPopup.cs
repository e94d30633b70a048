/*
 * Popup view bound to an AllianceMessageRecipientsContext; its Type override identifies it as
 * PopupType.AllianceMessageRecipientsPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups
{
    public class AllianceMessageRecipientsPopup : Common.Popup<AllianceMessageRecipientsContext>
    {
        public override PopupType Type
        {
            get { return PopupType.AllianceMessageRecipientsPopup; }
        }
    }
}
