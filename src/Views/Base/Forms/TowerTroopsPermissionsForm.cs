/*
 * Form view bound to a TowerTroopsPermissionsContext; its Type override identifies it as
 * FormType.TowerTroopsPermissionsForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.TowerTroopsPermissionsForm;

namespace Assets.Views.Base.Forms
{
    public class TowerTroopsPermissionsForm : Common.Form<TowerTroopsPermissionsContext>
    {
        public override FormType Type
        {
            get { return FormType.TowerTroopsPermissionsForm ; }
        }
    }
}
