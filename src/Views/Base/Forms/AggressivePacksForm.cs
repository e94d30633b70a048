/*
 * Declares the aggressive packs form view, bound to AggressivePacksFormContext, as
 * FormType.AggressivePacksForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.AggressivePackItems;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class AggressivePacksForm : Form<AggressivePacksFormContext>
	{
		public override FormType Type
		{
			get { return FormType.AggressivePacksForm; }
		}
	}
}
