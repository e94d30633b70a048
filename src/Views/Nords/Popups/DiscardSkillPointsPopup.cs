/*
 * Popup view over DiscardSkillPointsPopupContext; its only own member reports
 * PopupType.DiscardSkillPointsPopup as its type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Nords.Popups;
using Assets.Views.Base.Common;

namespace Assets.Views.Nords.Popups
{
    internal class DiscardSkillPointsPopup : Popup<DiscardSkillPointsPopupContext>
    {
        public override PopupType Type { get { return PopupType.DiscardSkillPointsPopup; } }
    }
}
