/*
 * News form bound to NordsNewsContext, reporting FormType.NewsForm and nothing more.
 */
using Assets.ViewModel.Nords.Forms.News;
using Assets.ViewModel.Base;
using Assets.Views.Base;
using Assets.Views.Base.Common;

namespace Assets.Views.Nords.Forms.News
{
	public class NordsNewsForm : Form<NordsNewsContext>
	{
		public override FormType Type
		{
			get { return FormType.NewsForm; }
		}
	}
}
