/*
 * Binds a MainNavigationContext through BaseView and adds no members.
 */
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Controls.MainScene.Navigation
{    
    public class MainNavigationView : BaseView<MainNavigationContext>
    {
    }
}
