/*
 * Internal form view bound to a SendResourcesContext; its Type override identifies it as
 * FormType.SendResourcesForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.SendResources;

namespace Assets.Views.Base.Forms
{
    internal class SendResourcesForm : Common.Form<SendResourcesContext>
    {
        public override FormType Type
        {
            get
            {
                return FormType.SendResourcesForm;
            }
        }
    }
}
