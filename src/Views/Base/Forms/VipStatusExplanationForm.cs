/*
 * Form view bound to a VipStatusExplanationContext; its Type override identifies it as
 * FormType.VipStatusExplanationForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.VipStatus;

namespace Assets.Views.Base.Forms
{
    public class VipStatusExplanationForm : Common.Form<VipStatusExplanationContext>
    {
        public override FormType Type
        {
            get { return FormType.VipStatusExplanationForm; }
        }
    }
}
