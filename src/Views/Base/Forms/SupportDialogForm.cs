/*
 * Form view bound to a SupportDialogFormContext; its Type override identifies it as
 * FormType.SupportDialogForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Faq;

namespace Assets.Views.Base.Forms
{
    public class SupportDialogForm : Common.Form<SupportDialogFormContext>
    {
        public override FormType Type
        {
            get { return FormType.SupportDialogForm; }
        }
    }
}
