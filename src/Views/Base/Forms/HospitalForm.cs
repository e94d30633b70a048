/*
 * Declares the hospital form view, bound to HospitalFormContext, and reports it as
 * FormType.HospitalForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.HospitalForm;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
    public class HospitalForm : Form<HospitalFormContext>
    {
        public override FormType Type
        {
            get { return FormType.HospitalForm; }
        }
    }
}
