/*
 * OnAwake registers this view, with its two ruler controllers and go-home button, as the shared
 * MapNavigation module, and OnDestroyed clears that slot, so other code may find it null.
 */
using Assets.Views.Base.Common;
using Assets.Views.NGUI.Controls.MainScene.Map;
using Assets.Views.NGUI.Controls.MainScene.Map.Rulers;
using Assets.Views.NGUI.Controls.MainScene.Map.Controls;

namespace Assets.Views.NGUI.Controls.MainScene.Navigation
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
