/*
 * Popup view bound to an AllianceChatSettingsContext; its Type override identifies it as
 * PopupType.AllianceChatSettingsPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups
{
    public class AllianceChatSettingsPopup : Common.Popup<AllianceChatSettingsContext>
    {
        public override PopupType Type
        {
            get { return PopupType.AllianceChatSettingsPopup; }
        }
    }
}
