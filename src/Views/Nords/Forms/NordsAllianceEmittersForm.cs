/*
 * Form bound to NordsAllianceEmittersContext, with type FormType.AllianceEmittersForm.
 */
using Assets.ViewModel.Nords.Forms.Embassy;
using Assets.ViewModel.Base;
using Assets.Views.Base;
using Assets.Views.Base.Common;

namespace Assets.Views.Nords.Forms
{
	public class NordsAllianceEmittersForm : Form<NordsAllianceEmittersContext>
	{
		public override FormType Type
		{
			get { return FormType.AllianceEmittersForm; }
		}
	}
}
