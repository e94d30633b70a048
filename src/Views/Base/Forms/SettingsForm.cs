/*
 * Form view bound to a SettingsContext; its Type override identifies it as FormType.SettingsForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Settings;

namespace Assets.Views.Base.Forms
{
    public class SettingsForm : Common.Form<SettingsContext>
    {
        public override FormType Type
        {
            get { return FormType.SettingsForm; }
        }
    }
}
