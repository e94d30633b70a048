/*
 * Declares the ranks permissions form view, bound to RanksPermissionsContext, as
 * FormType.RankPermissionsForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.RanksPermissions;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class RanksPermissionsForm : Form<RanksPermissionsContext>
	{
		public override FormType Type 
		{
			get { return FormType.RankPermissionsForm; }
		}
	}
}
