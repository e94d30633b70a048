/*
 * Modal popup view for an AlertPopupContext, identified as PopupType.AlertPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups
{
    public class AlertPopup: Common.Popup<AlertPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.AlertPopup; }
        }

        public override bool IsModal
        {
            get { return true; }
        }

        /// <summary>
        /// A cancel attempt is routed to the context's CancelAlert rather than closing the popup
        /// directly here.
        /// </summary>
        protected override void OnTryCancel()
        {
            Context.CancelAlert();
        }
    }
}
