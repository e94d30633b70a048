/*
 * A ModuleLoader that loads a Unity scene named by BundleObjectName instead of instantiating a
 * prefab. With LocalResource it starts the level load directly. For bundles, the scene hooks
 * register OnObjectLoaded with AppView.Bundles, and the level load starts when that callback
 * fires. After an additive load, the GameObject tagged "Scene" whose name equals the level name is
 * passed to AddModule, and InstantiateModule returns it unchanged, so it becomes Instance without
 * being copied. _isLoadingLvl rejects a second level load and blocks resuming bundle requests.
 */
using System.Collections;
using System.Linq;

namespace Assets.Views.Base.Common.Managing
{
    using UnityEngine;
    public class SceneLoader : ModuleLoader
    {
        public bool Additive = true;
        public bool DestroyAfterLoadLvl;
        private bool _isLoadingLvl;

        /// <summary>
        /// ModuleTemplate must be empty; a scene is always loaded by name.
        /// </summary>
        protected override void Load()
        {
            if (ModuleTemplate)
            {
                Log.Error("Module Loader wrong configuration: sceneloader can't load predefined ModuleTemplate", null, gameObject);
                return;
            }

            if (LoadSource == LoadSources.LocalResource)
            {
                LoadLevel(BundleObjectName);
            }
            TryLoadBundle();
        }

        /// <summary>
        /// After the level load has started, re-enabling must not request the bundle again.
        /// </summary>
        protected override void TryResumeDownLoad()
        {
            if (_isLoadingLvl)
                return;
            base.TryResumeDownLoad();
        }

        #region Bundles

        protected override void UnsubscribeLoadingGameObject(string objName, System.Action<GameObject> onLoaded)
        {
            AppView.Bundles.UnsubscribeLoadingScene(objName, OnObjectLoaded);
        }

        /// <summary>
        /// The object argument is ignored; the scene is loaded by BundleObjectName.
        /// </summary>
        protected override void OnObjectLoaded(GameObject go)
        {
            LoadLevel(BundleObjectName);
        }

        #endregion Bundles

        private void LoadLevel(string lvlName)
        {
            if (_isLoadingLvl) 
            {
                Log.Error("Already loading level!");
                return;
            }
            // Set before the coroutine starts, so a second call while loading is only logged.
            _isLoadingLvl = true;
            StartCoroutine(LoadLevelCoroutine(lvlName));
        }

        private IEnumerator LoadLevelCoroutine(string lvlName)
        {
            AsyncOperation loadingOperation;

            if (Additive)
            {
                loadingOperation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(lvlName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
            }
            else
            {
                DontDestroyOnLoad(gameObject);
                // The non-additive branch replaces the current scene and keeps this object alive
                // across the load.
                loadingOperation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(lvlName, UnityEngine.SceneManagement.LoadSceneMode.Single);
            }
            // If no operation is returned, the code goes on at once without waiting.
            if (loadingOperation != null)
            {
                yield return loadingOperation;
            }

            var scenes = GameObject.FindGameObjectsWithTag("Scene");
            // Null when no object carries the tag, in which case AddModule logs an error. If
            // tagged objects exist but none has the level's name, First throws
            // InvalidOperationException.
            var sceneRoot = scenes.Length > 0
                          ? scenes.First(o => o.name == lvlName)
                          : null;

            if (Additive)
            {
                AddModule(sceneRoot);
            }

            if (DestroyAfterLoadLvl)
                DestroyObject(gameObject); 
        }

        protected override bool CanGetBundleForGameObject(string objName)
        {
            return AppView.Bundles.CanGetBundleForScene(BundleObjectName);
        }

        /// <summary>
        /// Always returns null, so TryLoadBundle records the name as pending and loading continues
        /// only through the OnObjectLoaded callback.
        /// </summary>
        protected override GameObject GetOrWaitGameObject(string objName, bool rise = false, System.Action<GameObject> onLoaded = null)
        {
            AppView.Bundles.GetOrWaitScene(BundleObjectName, RiseLoadPriority, OnObjectLoaded);
            return null;
        }

        protected override GameObject InstantiateModule(GameObject go)
        {
            return go;
        }
    }
}
