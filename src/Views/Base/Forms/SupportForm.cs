/*
 * Form view bound to a SupportFormContext; its Type override identifies it as
 * FormType.SupportForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Faq;

namespace Assets.Views.Base.Forms
{
    public class SupportForm : Common.Form<SupportFormContext>
    {
        public override FormType Type
        {
            get { return FormType.SupportForm; }
        }
    }
}
