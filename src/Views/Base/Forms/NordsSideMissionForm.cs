/*
 * Declares the side mission form view, bound to NordsSideMissionContext, as
 * FormType.SideMissionForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.SideMissions;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class NordsSideMissionForm : Form<NordsSideMissionContext>
	{
		public override FormType Type
		{
			get { return FormType.SideMissionForm; }
		}
	}
}
