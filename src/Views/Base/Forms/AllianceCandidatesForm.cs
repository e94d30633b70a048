/*
 * Declares the alliance candidates form view, bound to AllianceCandidatesContext, as
 * FormType.AllianceCandidatesForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Embassy.Members;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class AllianceCandidatesForm : Form<AllianceCandidatesContext>
	{
		public override FormType Type 
		{
			get { return FormType.AllianceCandidatesForm; }
		}
	}
}
