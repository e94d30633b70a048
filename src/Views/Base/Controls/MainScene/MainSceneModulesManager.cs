/*
 * Holds references to the main scene's map navigation, map, sector manager and action panel
 * notifications, shared through MainSceneView.Modules. Any field may be null; MainSceneView's
 * static accessors check MapNavigation for null.
 */
using Assets.Views.Base.Controls.MainScene.Map;
using Assets.Views.Base.Controls.MainScene.Map.Rulers;
using Assets.Views.Base.Controls.MainScene.Navigation;
using Assets.Views.Base.Controls.MainScene.Notification;
using Assets.Views.Base.Controls.MainScene.Sector.Building;

namespace Assets.Views.Base.Controls.MainScene
{
    public class MainSceneModulesManager
    {
        public GlobalMapNavigationView MapNavigation;
        public GlobalMapView Map;
        public ISectorManager Sector;
        public ActionPanelNotificationView ActionPanelNotifications;
    }
}
