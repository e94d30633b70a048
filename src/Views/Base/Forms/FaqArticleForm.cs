/*
 * Declares the FAQ article form view, bound to FaqArticleFormContext, as FormType.FaqArticleForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Faq;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class FaqArticleForm : Form<FaqArticleFormContext>
	{
		public override FormType Type 
		{
			get { return FormType.FaqArticleForm; }
		}
	}
}
