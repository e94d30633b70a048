/*
 * Form view bound to a SelectAvatarFormContext; its Type override identifies it as
 * FormType.SelectAvatarForm.
 */
using Assets.Views.Base.Common;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.SelectAvatar;

namespace Assets.Views.Base.Forms
{
    public class SelectAvatarForm : Form<SelectAvatarFormContext>
    {
        public override FormType Type
        {
            get { return FormType.SelectAvatarForm; }
        }
    }
}
