/*
 * A BaseView typed to MainNavigationContext, adding no behavior.
 */
using Assets.Views.Base.Common;
using Assets.ViewModel.Base.Controls.MainScene;

namespace Assets.Views.NGUI.Controls.MainScene.Navigation {

    public class MainNavigationView : BaseView<MainNavigationContext> { }
}
