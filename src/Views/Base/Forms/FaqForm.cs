/*
 * Declares the FAQ form view, bound to FaqFormContext, as FormType.FaqForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Faq;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class FaqForm : Form<FaqFormContext>
	{
		public override FormType Type 
		{
			get { return FormType.FaqForm; }
		}
	}
}
