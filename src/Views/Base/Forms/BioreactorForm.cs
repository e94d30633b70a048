/*
 * Declares the bioreactor form view, bound to BioreactorContext, and reports it as
 * FormType.BioreactorForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Bioreactor;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
    public class BioreactorForm : Form<BioreactorContext>
    {
        public override FormType Type
        {
            get { return FormType.BioreactorForm; }
        }
    }
}
