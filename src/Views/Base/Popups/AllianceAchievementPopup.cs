/*
 * Popup view bound to an AllianceAchievementPopupContext; its Type override identifies it as
 * PopupType.AllianceAchievementPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups
{
    public class AllianceAchievementPopup : Common.Popup<AllianceAchievementPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.AllianceAchievementPopup; }
        }
    }
}
