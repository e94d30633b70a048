/*
 * Form view bound to a TroopsSendingContext; its Type override identifies it as
 * FormType.TroopsSendingForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.TroopsSending;

namespace Assets.Views.Base.Forms
{
    public class TroopsSendingForm : Common.Form<TroopsSendingContext>
    {
        public override FormType Type
        {
            get { return FormType.TroopsSendingForm; }
        }
    }
}
