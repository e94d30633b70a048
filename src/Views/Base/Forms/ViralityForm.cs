/*
 * Form view bound to a ViralityContext; its Type override identifies it as FormType.ViralityForm.
 */
using System;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Virality;

namespace Assets.Views.Base.Forms
{
    public class ViralityForm : Common.Form<ViralityContext>
    {
        public override FormType Type
        {
            get { return FormType.ViralityForm; }
        }
    }
}
