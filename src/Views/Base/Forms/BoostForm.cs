/*
 * Declares the boost form view, bound to BoostContext, as FormType.BoostForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class BoostForm : Form<BoostContext>
	{
		public override FormType Type 
		{
			get { return FormType.BoostForm; }
		}
	}
}
