/*
 * Form bound to NordsEmitterInfoContext that reports the EmitterInfoForm type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Emitters;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class NordsEmitterInfoForm : Form<NordsEmitterInfoContext>
	{
		public override FormType Type
		{
			get { return FormType.EmitterInfoForm; }
		}
	}
}
