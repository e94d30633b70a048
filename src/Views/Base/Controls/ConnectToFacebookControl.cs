/*
 * Gives BaseView its context type without adding any members.
 */
using Assets.ViewModel.Base.Forms.Virality;

namespace Assets.Views.Base.Controls
{
    public class ConnectToFacebookControl : Common.BaseView<ConnectToFacebookControlContext>{}
}
