/*
 * Form view bound to a SideMissionContext; its Type override identifies it as
 * FormType.SideMissionForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.SideMissions;

namespace Assets.Views.Base.Forms
{
    public class SideMissionForm : Common.Form<SideMissionContext>
    {
        public override FormType Type
        {
            get { return FormType.SideMissionForm; }
        }
    }
}
