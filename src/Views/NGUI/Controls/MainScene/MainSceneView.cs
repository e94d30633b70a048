/*
 * Sets up the main scene. Awake gets the scene context, registers it with AppViewModel.MainScene
 * and opens either the sector or the map according to DefaultView. OnDestroy resets the main scene
 * model. A static Modules holder, shared by all instances, keeps the map navigation pieces; the
 * static ruler and go-home properties read through it and return null until MapNavigation is set.
 */
using Assets.ViewModel.Base.Controls.MainScene;
using System.Collections.Generic;
using Assets.ViewModel.Base;
using Assets.Views.NGUI.Controls.MainScene.Map.Controls;
using Assets.Views.NGUI.Controls.MainScene.Map.Rulers;
using Assets.Views.NGUI.Controls.MainScene.Navigation;
using Assets.Views.NGUI.Controls.MainScene.Sector.Building;
using Assets.Views.NGUI.Controls.MainScene.Map;

namespace Assets.Views.NGUI.Controls.MainScene
{
    /// <summary>
    /// Plain holder of scene module references, reached through the static MainSceneView.Modules.
    /// </summary>
    public class MainSceneModulesManager
    {
        public GlobalMapNavigationView MapNavigation;
        public GlobalMapView Map;
        public Notification.ActionPanelNotificationView ActionPanelNotifications;
        public ISectorManager Sector;
    }

    public class MainSceneView : Base.Common.BaseView
    {
        public enum DefaultViews
        {
            Sector,
            Map
        }

        public DefaultViews DefaultView = DefaultViews.Sector;

        /// <summary>
        /// Static, so the module references can be reached without a view instance and are shared
        /// by every instance.
        /// </summary>
        public static readonly MainSceneModulesManager Modules = new MainSceneModulesManager();

        public static GlobalMapRulerController RulersVertical
        {
            get
            {
                return Modules.MapNavigation == null ? null : Modules.MapNavigation.RulersVertical;
            }
        }

        public static GlobalMapRulerController RulersHorizontal
        {
            get
            {
                return Modules.MapNavigation == null ? null : Modules.MapNavigation.RulersHorizontal;
            }
        }

        public static GlobalMapGoHomeButton GoHomeButton
        {
            get
            {
                return Modules.MapNavigation == null ? null : Modules.MapNavigation.GoHomeButton;
            }
        }

        public MainSceneContext Context { get; private set; }

        #region Lifecycle

        /// <summary>
        /// GetContext is virtual, so a subclass can supply a different context. The result is
        /// assigned to both this class's Context and the base view's Context before base.Awake
        /// runs.
        /// </summary>
        protected sealed override void Awake()
        {
            var context = GetContext();
            Context = context;
            base.Context = context;

            AppViewModel.MainScene.SetMainSceneContext(Context);

            // The default view is opened only after SetMainSceneContext, so the main scene model
            // already holds this context.
            switch (DefaultView)
            {
                case DefaultViews.Map:
                    AppViewModel.MainScene.OpenMap();
                    break;
                case DefaultViews.Sector:
                    AppViewModel.MainScene.OpenSector();
                    break;
            }

            base.Awake();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Reset runs after the base teardown has finished.
            AppViewModel.MainScene.Reset();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Lazy sequence: the reward flag is read only when the caller enumerates it. The sequence
        /// is empty when no session chest reward is available.
        /// </summary>
        public IEnumerable<PopupType> GetDoNotClosePopups()
        {
            if (Context.SessionChestAvailableReward)
                yield return PopupType.SessionChestLoyaltyPopup;
        }

        /// <summary>
        /// Gets the context.
        /// </summary>
        protected virtual MainSceneContext GetContext()
        {
            return AppViewModel.MainScene.Context;
        }

        #endregion
    }
}
