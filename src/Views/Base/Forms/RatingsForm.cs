/*
 * Declares the ratings form view, bound to RatingsContext, as FormType.RatingsForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Ratings;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class RatingsForm : Form<RatingsContext>
	{
		public override FormType Type 
		{
			get { return FormType.RatingsForm; }
		}
	}
}
