/*
 * Declares the own rating form view, bound to OwnRatingContext, as FormType.OwnRatingForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Ratings;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class OwnRatingForm : Form<OwnRatingContext>
	{
		public override FormType Type 
		{
			get { return FormType.OwnRatingForm; }
		}
	}
}
