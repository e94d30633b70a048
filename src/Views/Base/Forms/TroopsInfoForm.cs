/*
 * Form view bound to a TroopsInfoContext; its Type override identifies it as FormType.TroopsInfo.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.TroopsInfo;

namespace Assets.Views.Base.Forms
{
    public class TroopsInfoForm : Common.Form<TroopsInfoContext>
    {
        public override FormType Type
        {
            get { return FormType.TroopsInfo; }
        }
    }
}
