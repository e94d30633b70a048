/*
 * Declares the alliance members form view, bound to AllianceMembersContext, as
 * FormType.AllianceMembersForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Embassy.Members;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class AllianceMembersForm : Form<AllianceMembersContext>
	{
		public override FormType Type 
		{
			get { return FormType.AllianceMembersForm; }
		}
	}
}
