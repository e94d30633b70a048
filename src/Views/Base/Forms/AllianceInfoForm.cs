/*
 * Declares the alliance info form view, bound to AllianceInfoContext, as
 * FormType.AllianceInfoForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Alliances;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class AllianceInfoForm : Form<AllianceInfoContext>
	{
		public override FormType Type 
		{
			get { return FormType.AllianceInfoForm; }
		}
	}
}
