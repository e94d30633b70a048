/*
 * Declares the alliance settings form view, bound to AllianceSettingsContext, as
 * FormType.AllianceSettingsForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.AllianceSettings;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class AllianceSettingsForm : Form<AllianceSettingsContext>
	{
		public override FormType Type 
		{
			get { return FormType.AllianceSettingsForm; }
		}
	}
}
