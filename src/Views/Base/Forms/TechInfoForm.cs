/*
 * Form view bound to a TechInfoContext; its Type override identifies it as FormType.TechInfoForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.TechInfo;

namespace Assets.Views.Base.Forms
{
    public class TechInfoForm : Common.Form<TechInfoContext>
    {
        public override FormType Type
        {
            get { return FormType.TechInfoForm; }
        }
    }
}
