/*
 * Form view bound to a TreasureBoxContext; its Type override identifies it as
 * FormType.TreasureBoxForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.TreasureBox;

namespace Assets.Views.Base.Forms
{
    public class TreasureBoxForm : Common.Form<TreasureBoxContext>
    {
        public override FormType Type
        {
            get { return FormType.TreasureBoxForm; }
        }
    }
}
