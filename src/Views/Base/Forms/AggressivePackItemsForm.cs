/*
 * Declares the aggressive pack items form view, bound to AggressivePackFormContext, as
 * FormType.AggressivePackItemsForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.AggressivePackItems;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class AggressivePackItemsForm : Form<AggressivePackFormContext>
	{
		public override FormType Type
		{
			get { return FormType.AggressivePackItemsForm; }
		}
	}
}
