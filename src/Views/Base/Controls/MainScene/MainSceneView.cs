/*
 * Connects the main scene to its view-model. Awake obtains the scene context, registers it with
 * AppViewModel.MainScene and opens the configured default view, and only then runs base
 * initialisation. OnDestroy resets the scene view-model after the base teardown. Static accessors
 * expose the shared module references, returning null while no map navigation is set.
 */
using System.Collections.Generic;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.Views.Base.Common;
using Assets.Views.Base.Controls.MainScene.Map;
using Assets.Views.Base.Controls.MainScene.Map.Controls;
using Assets.Views.Base.Controls.MainScene.Map.Rulers;

namespace Assets.Views.Base.Controls.MainScene
{
    public class MainSceneView : BaseView
    {
        #region Viewer

        public MainSceneView.DefaultViews DefaultView;

        #endregion

        #region Public

        /// <summary>
        /// Static, so one set of module references is shared by every main scene instance.
        /// </summary>
        public static readonly MainSceneModulesManager Modules = new MainSceneModulesManager();

        public static GlobalMapRulerController RulersVertical
        {
            get { return Modules.MapNavigation == null ? null : Modules.MapNavigation.RulersVertical; }
        }

        public static GlobalMapRulerController RulersHorizontal
        {
            get { return Modules.MapNavigation == null ? null : Modules.MapNavigation.RulersHorizontal; }
        }


        public static GlobalMapGoHomeButton GoHomeButton
        {
            get { return Modules.MapNavigation == null ? null : Modules.MapNavigation.GoHomeButton; }
        }

        #endregion

        #region Properties (public)

        public MainSceneContext Context { get; private set; }

        #endregion

        protected sealed override void Awake()
        {
            // The context is assigned to both this property and the base one before base.Awake
            // runs.
            base.Context = Context = GetContext();
            AppViewModel.MainScene.SetMainSceneContext(Context);

            switch (DefaultView)
            {
                case MainSceneView.DefaultViews.Map:
                    AppViewModel.MainScene.OpenMap();
                    break;
                case MainSceneView.DefaultViews.Sector:
                    AppViewModel.MainScene.OpenSector();
                    break;
                default:
                    break;
            }

            base.Awake();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            AppViewModel.MainScene.Reset();
        }

        public IEnumerable<PopupType> GetDoNotClosePopups()
        {
            // The iterator is lazy, so the reward flag is read when the caller enumerates the
            // result, not when the method is called.
            if (Context.SessionChestAvailableReward)
                yield return PopupType.SessionChestLoyaltyPopup;
        }

        /// <summary>
        /// Subclasses can supply a different context here, since Awake itself is sealed.
        /// </summary>
        protected virtual MainSceneContext GetContext()
        {
            return AppViewModel.MainScene.Context;
        }

        public enum DefaultViews
        {
            Sector,
            Map
        }
    }
}
