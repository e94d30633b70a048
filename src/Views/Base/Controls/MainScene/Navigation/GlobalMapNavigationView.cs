/*
 * While alive, registers itself as MainSceneView.Modules.MapNavigation and clears that slot again
 * on destroy. It holds the vertical and horizontal ruler controllers and the go-home button.
 */
using Assets.Views.Base.Controls.MainScene.Map;
using Assets.Views.Base.Controls.MainScene.Map.Rulers;
using Assets.Views.Base.Controls.MainScene.Map.Controls;

namespace Assets.Views.Base.Controls.MainScene.Navigation
{
    public class GlobalMapNavigationView : GlobalMapBaseView
    {
        public GlobalMapRulerController RulersVertical;
        public GlobalMapRulerController RulersHorizontal;

        public GlobalMapGoHomeButton GoHomeButton;

        protected override void OnAwake()
        {
            MainSceneView.Modules.MapNavigation = this;
        }

        protected override void OnDestroyed()
        {
            MainSceneView.Modules.MapNavigation = null;
        }
    }
}
