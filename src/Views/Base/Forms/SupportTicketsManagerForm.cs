/*
 * Internal form view bound to a SupportTicketsManagerContext; its Type override identifies it as
 * FormType.SupportTicketsManagerForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Faq;

namespace Assets.Views.Base.Forms
{
    internal class SupportTicketsManagerForm : Common.Form<SupportTicketsManagerContext>
    {
        public override FormType Type
        {
            get { return FormType.SupportTicketsManagerForm; }
        }
    }
}
