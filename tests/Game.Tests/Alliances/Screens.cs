using System;
using System.Linq;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.Views.Base.Common;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// The main scene's forms and popups without the game's scenes: the main scene's context, a UI root for the
    /// layers and, for the views a test names, prefabs that hold only the view (as the start example makes them),
    /// so a tap that opens a screen opens it with the state it hands on.
    /// </summary>
    internal static class Screens
    {
        /// <summary>Runs the body (on the main thread) in the main scene, the views named given as their prefabs.</summary>
        public static void InMainScene(Action body, params Type[] views)
        {
            if (UnityEngine.Object.FindObjectOfType<UIRoot>() == null) new GameObject("UI Root").AddComponent<UIRoot>();
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            Host.ResourceProvider = (path, type) =>
            {
                // The layers' camera, and the views.
                var components = path == "Prefabs/Controls/UICamera" ? new[] { typeof(Camera), typeof(UICamera) }
                    : views.Where(v => path.EndsWith("/" + v.Name, StringComparison.Ordinal)).ToArray();
                if (components.Length == 0) return null;
                var prefab = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
                prefab.transform.SetParent(prefabs.transform, false);
                foreach (var component in components) prefab.AddComponent(component);
                return prefab;
            };
            AppViewModel.MainScene.SetMainSceneContext(new MainSceneContext(null, null, null));
            try { body(); }
            finally
            {
                AppViewModel.CloseAllPopups();
                while (AppViewModel.Forms.FormsCount > 0) AppViewModel.Forms.CloseSync();
                AppViewModel.MainScene.Reset();
                Host.ResourceProvider = null;
            }
        }

        /// <summary>The context of the open screen that shows one of this type, once it is open (refreshed).</summary>
        public static TContext Opened<TContext>() where TContext : class, IContext
        {
            Main.Until(() => AppViewModel.RefreshQueue.TryRefresh() && Find<TContext>() != null);
            return Find<TContext>();
        }

        private static TContext Find<TContext>() where TContext : class, IContext
        {
            return UnityEngine.Object.FindObjectsOfType<BaseView>().Select(v => v.Context).OfType<TContext>().FirstOrDefault();
        }
    }
}
