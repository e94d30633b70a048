/*
 * Declares the embassy form view, bound to EmbassyContext, as FormType.EmbassyForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class EmbassyForm : Form<EmbassyContext>
	{
		public override FormType Type 
		{
			get { return FormType.EmbassyForm; }
		}
	}
}
