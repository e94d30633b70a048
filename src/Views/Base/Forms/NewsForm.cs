/*
 * Declares the news form view, bound to NewsContext, as FormType.NewsForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.News;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class NewsForm : Form<NewsContext>
	{
		public override FormType Type 
		{
			get { return FormType.NewsForm; }
		}
	}
}
