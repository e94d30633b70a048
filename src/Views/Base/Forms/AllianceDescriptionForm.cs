/*
 * Declares the alliance description form view, bound to AllianceDescriptionContex, as
 * FormType.AllianceDescriptionForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.AllianceDescription;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class AllianceDescriptionForm : Form<AllianceDescriptionContex>
	{
		public override FormType Type 
		{
			get { return FormType.AllianceDescriptionForm; }
		}
	}
}
