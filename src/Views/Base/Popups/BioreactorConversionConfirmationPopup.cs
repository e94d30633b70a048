/*
 * Modal popup view that reuses PurchaseConfirmationContext as its view model; Type reports
 * PopupType.BioreactorConversionConfirmationPopup and IsModal returns true.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups
{
    public class BioreactorConversionConfirmationPopup:
        Common.Popup<PurchaseConfirmationContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.BioreactorConversionConfirmationPopup;
            }
        }

        public override bool IsModal
        {
            get { return true; }
        }
    }
}
