using Assets.ViewModel.Base.Controls;
using Assets.Views.Base.Common;

namespace Assets.Views.NGUI.Controls
{
    /// <summary>
    /// View bound to GooglePlayGamesContext with no behaviour of its own.
    /// </summary>
    public class GooglePlayGamesView : BaseView<GooglePlayGamesContext>
    {
    }
}
