/*
 * View whose context is a ViralitySharingContext built from the form type set in the inspector.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Virality;
using Assets.Views.Base.Common;

namespace Assets.Views.NGUI.Controls
{
    class ViralitySharingControl : BaseView
    {
        public FormType Type = FormType.QuestsForm;

        protected override void Awake()
        {
            // Created before base.Awake, so the context is already set when that call runs.
            Context = new ViralitySharingContext(Type);
            base.Awake();
        }
    }
}
