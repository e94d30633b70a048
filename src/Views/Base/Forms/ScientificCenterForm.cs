/*
 * Form view bound to a ScientificCenterContext; its Type override identifies it as
 * FormType.ScientificCenterForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.ScientificCenter;

namespace Assets.Views.Base.Forms
{
    public class ScientificCenterForm : Common.Form<ScientificCenterContext>
    {
        public override FormType Type
        {
            get { return FormType.ScientificCenterForm; }
        }
    }
}
