/*
 * Modal popup view for an AuthQuestionContext; Type reports PopupType.AuthQuestionPopup and
 * IsModal returns true.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups
{
    public class AuthQuestionPopup : Common.Popup<AuthQuestionContext>
    {
        public override PopupType Type
        {
            get { return PopupType.AuthQuestionPopup; }
        }

        public override bool IsModal
        {
            get { return true; }
        }
    }
}
