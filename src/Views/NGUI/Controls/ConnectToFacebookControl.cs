/*
 * View bound to ConnectToFacebookControlContext, adding nothing to its base.
 */
namespace Assets.Views.NGUI.Controls
{
	public class ConnectToFacebookControl : Assets.Views.Base.Common.BaseView<Assets.ViewModel.Base.Forms.Virality.ConnectToFacebookControlContext>
	{
	}
}
