/*
 * Form view bound to a SendAntigenContext; its Type override identifies it as
 * FormType.SendAntigenForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Emitters;

namespace Assets.Views.Base.Forms
{
    public class SendAntigenForm : Common.Form<SendAntigenContext>
    {
        public override FormType Type
        {
            get
            {
                return FormType.SendAntigenForm;
            }
        }
    }
}
