/*
 * Binds a view to the Google Play Games context, adding no behaviour beyond its base view.
 */
using Assets.ViewModel.Base.Controls;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Controls
{
    public class GooglePlayGamesView : BaseView<GooglePlayGamesContext>
    {}
}
