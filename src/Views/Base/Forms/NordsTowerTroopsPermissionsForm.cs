/*
 * Declares the tower troops permissions form view, bound to NordsTowerTroopsPermissionsContext, as
 * FormType.TowerTroopsPermissionsForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.TowerTroopsPermissionsForm;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class NordsTowerTroopsPermissionsForm : Form<NordsTowerTroopsPermissionsContext>
	{
		public override FormType Type
		{
			get { return FormType.TowerTroopsPermissionsForm; }
		}
	}
}
