/*
 * Declares the emitter info form view, bound to EmitterInfoContext, as FormType.EmitterInfoForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Emitters;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class EmitterInfoForm : Form<EmitterInfoContext>
	{
		public override FormType Type 
		{
			get { return FormType.EmitterInfoForm; }
		}
	}
}
