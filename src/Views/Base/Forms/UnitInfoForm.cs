/*
 * Form view bound to a UnitInfoContext; its Type override identifies it as FormType.UnitInfoForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.UnitInfo;

namespace Assets.Views.Base.Forms
{
    public class UnitInfoForm : Common.Form<UnitInfoContext>
    {
        public override FormType Type
        {
            get { return FormType.UnitInfoForm; }
        }
    }
}
