/*
 * Form view bound to a RegistrationContext; its Type override identifies it as
 * FormType.RegistrationForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Authorization;

namespace Assets.Views.Base.Forms
{
    public class RegistrationForm : Common.Form<RegistrationContext>
    {
        public override FormType Type
        {
            get { return FormType.RegistrationForm; }
        }
    }
}
