/*
 * View that builds its ViralitySharingContext from the configured form type, assigning it before
 * the base Awake runs so the base setup sees it.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Virality;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Controls
{
	internal class ViralitySharingControl : BaseView<ViralitySharingContext>
	{
		public FormType Type = FormType.QuestsForm;

		protected override void Awake()
		{
			Context = new ViralitySharingContext(Type);
			base.Awake();
		}
	}
}
