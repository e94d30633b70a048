/*
 * Declares the alliance mission form view, bound to AllianceMissionContext, as
 * FormType.AllianceMissionForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.AllianceMissionForm;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class AllianceMissionForm : Form<AllianceMissionContext>
	{
		public override FormType Type 
		{
			get { return FormType.AllianceMissionForm; }
		}
	}
}
