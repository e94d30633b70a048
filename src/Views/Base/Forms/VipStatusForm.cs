/*
 * Form view bound to a VipStatusContext; its Type override identifies it as
 * FormType.VipStatusForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.VipStatus;

namespace Assets.Views.Base.Forms
{
    public class VipStatusForm : Common.Form<VipStatusContext>
    {
        public override FormType Type
        {
            get { return FormType.VipStatusForm; }
        }
    }
}
