/*
 * Creates one module object at runtime and parents it in the scene, either from a prefab, from a
 * Resources path or from an object fetched asynchronously through AppView.Bundles. LoadType picks
 * what starts Load (Awake, OnEnable, a Start coroutine, or an explicit LoadOnDemand call), and
 * LoadSource picks how Load obtains a template. Local templates go straight to AddModule. Bundle
 * templates go through TryLoadBundle, which either gets the object at once or records its name in
 * _waitingBundleObject until OnObjectLoaded is called back. AddModule instantiates at most one
 * Instance, then calls OnModuleLoaded and raises ModuleLoaded. OnDisable and OnEnable pause and
 * resume a pending bundle request and hide, show or destroy the instance according to UnloadType.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Assets.Dependencies.Helpers;
using Assets.Dependencies.Logging;

namespace Assets.Views.Base.Common.Managing
{
    using UnityEngine;

    public class ModuleLoader : MonoBehaviour
    {
        /// <summary>
        /// Static and resolved to ModuleLoader itself, so subclasses such as SceneLoader log
        /// through this same logger.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Types

        public enum AddModuleTypes
        {
            /// <summary>
            /// Создает в качестве моего ребенка
            /// </summary>
            AsChild,
            /// <summary>
            /// Создает в качестве ребенка моего родителя
            /// </summary>            
            NearSelf,
            /// <summary>
            /// Создает в качестве ребенка у корневого объекта сцены
            /// </summary>
            AsRoot,
        }
        /// <summary>
        /// Never leaves the instance untouched on disable. DisableOnly deactivates it and
        /// reactivates it on enable. DestroyOnDisable destroys it and also forgets a pending bundle
        /// request, so that request is not resumed on enable.
        /// </summary>
        public enum UnloadTypes
        {
            Never,
            DisableOnly,
            DestroyOnDisable
        }
        /// <summary>
        /// OnAwake and OnEnable load from those callbacks; Delayed and OnFirstFixedUpdate load from
        /// the Start coroutine; OnDemand loads only through LoadOnDemand.
        /// </summary>
        public enum LoadTypes
        {
            OnAwake,
            OnEnable,
            Delayed,
            OnDemand,
            OnFirstFixedUpdate
        }

        /// <summary>
        /// LocalPrefab instantiates ModuleTemplate as assigned. LocalResource passes
        /// BundleObjectName to Resources.Load. RemoteBundle asks AppView.Bundles for an object
        /// named BundleObjectName.
        /// </summary>
        public enum LoadSources
        {
            LocalPrefab,
            RemoteBundle,
            LocalResource
        }
        #endregion

        public LoadTypes LoadType;
        public UnloadTypes UnloadType;
        public AddModuleTypes AddModuleType;
        public LoadSources LoadSource;
        public GameObject ModuleTemplate;
        /// <summary>
        /// Used only with LoadTypes.Delayed.
        /// </summary>
        public float DelaySeconds;
        /// <summary>
        /// Resources path for LocalResource, bundle object name for RemoteBundle, and the key of
        /// CachedLocalPrefabs.
        /// </summary>
        public string BundleObjectName;
        public bool RiseLoadPriority;
        /// <summary>
        /// Applies only to AsChild and NearSelf; AsRoot never changes the layer.
        /// </summary>
        public bool SetLoaderLayer = true;
        /// <summary>
        /// After every successful AddModule, Stub is destroyed unless it is this loader's own
        /// object while the module is its child.
        /// </summary>
        public bool DestroyStubAfterLoad;
        public GameObject Stub;
        public GameObject Instance { get; private set; }
        /// <summary>
        /// True from the moment a bundle request is deferred until OnObjectLoaded clears the name.
        /// </summary>
        public bool IsLoading { get { return !string.IsNullOrEmpty(_waitingBundleObject); } }

        public event System.Action ModuleLoaded;

        private string _waitingBundleObject;

        /// <summary>
        /// Static, so every loader shares one Resources cache. An entry whose prefab has been
        /// destroyed compares equal to null and is loaded again.
        /// </summary>
        private static readonly Dictionary<string,GameObject> CachedLocalPrefabs = new Dictionary<string, GameObject>();

        /// <summary>
        /// AddModule refuses to add while Instance is set, so the current instance is dropped
        /// first. With destroyInstance false the old object stays in the scene and the loader only
        /// forgets it.
        /// </summary>
        public void LoadOnDemand(bool destroyInstance = true)
        {
            if (LoadType != LoadTypes.OnDemand)
                return;
            Unload(destroyInstance);
            Load();
        }

        /// <summary>
        /// Clearing ModuleTemplate makes the next RemoteBundle Load fetch BundleObjectName anew
        /// instead of reinstantiating the last fetched object. Clearing the name makes IsLoading
        /// false, so OnEnable will not resume the old request.
        /// </summary>
        public void StopLoadOnDemand()
        {
            if (LoadType != LoadTypes.OnDemand)
                return;

            ModuleTemplate = null;
            StopWaitForLoad();
            _waitingBundleObject = null;
        }

        #region UnityCallbacks

        protected void Awake()
        {
            // Only logged. Load then instantiates the preset template and never contacts the
            // bundle system.
            if (LoadSource == LoadSources.RemoteBundle && ModuleTemplate != null)
                Log.Error("Module Loader wrong configuration: Remote bundle source with predefined ModuleTemplate", null, gameObject);

            if (LoadType == LoadTypes.OnAwake)
                Load();
        }

        /// <summary>
        /// Unity runs an IEnumerator Start as a coroutine. Delayed waits DelaySeconds of scaled
        /// time. OnFirstFixedUpdate waits until after the next fixed step. Other load types finish
        /// immediately.
        /// </summary>
        protected IEnumerator Start() 
        {
            switch (LoadType)
            {
                case LoadTypes.Delayed:
                    yield return new WaitForSeconds(DelaySeconds);
                    Load();
                    break;
                case LoadTypes.OnFirstFixedUpdate:
                    yield return new WaitForFixedUpdate();
                    Load();
                    break;
            }
        }

        protected void OnEnable()
        {
            // Runs on every enable. When a DisableOnly instance still exists, AddModule returns
            // early, so no duplicate is created.
            if (LoadType == LoadTypes.OnEnable)
                Load();

            if ((Instance) && UnloadType == UnloadTypes.DisableOnly)
                Instance.SetActive(true);

            // resume unfinished download
            TryResumeDownLoad();
        }

        /// <summary>
        /// With no Instance, a bundle request may still be pending. For Never and DisableOnly the
        /// callback is detached but the name is kept, and OnEnable later requests it again.
        /// </summary>
        protected void OnDisable()
        {
            if (Instance)
            {
                if (UnloadType == UnloadTypes.DisableOnly)
                    Instance.SetActive(false);
                else if (UnloadType == UnloadTypes.DestroyOnDisable)
                    Unload(destroyInstance: true);
            }
            else
            {
                // loading in progress.
                StopWaitForLoad();
                if (UnloadType == UnloadTypes.DestroyOnDisable)
                    _waitingBundleObject = null;
            }
        }

        /// <summary>
        /// Called after Instance is set and before the ModuleLoaded event, so overrides can read
        /// Instance.
        /// </summary>
        protected virtual void OnModuleLoaded()
        {
            
        }

        #endregion UnityCallbacks

        protected virtual void Load()
        {
            if (LoadSource == LoadSources.LocalResource)
            {
                GameObject prefab;
                // A miss, or a cached prefab that has since been destroyed, reloads from
                // Resources. When Resources has nothing, Load returns silently and ModuleTemplate
                // is left null.
                if (!CachedLocalPrefabs.TryGetValue(BundleObjectName, out prefab) || prefab == null)
                {
                    ModuleTemplate = Resources.Load<GameObject>(BundleObjectName);
                    if (ModuleTemplate != null)
                        CachedLocalPrefabs[BundleObjectName] = ModuleTemplate;
                    else
                        return;
                }
                else
                {
                    ModuleTemplate = prefab;
                }
            }

            // A RemoteBundle loader that already holds a template from an earlier fetch
            // instantiates it directly. Only an empty template triggers a bundle request.
            if (LoadSource != LoadSources.RemoteBundle || ModuleTemplate)
                AddModule(ModuleTemplate);
            else
                TryLoadBundle();
        }

        /// <summary>
        /// Virtual so that SceneLoader can register an existing object without copying it.
        /// </summary>
        protected virtual GameObject InstantiateModule(GameObject go)
        {
            return Object.Instantiate(go);
        }

        protected void AddModule(GameObject go)
        {
            if (!go)
            {
                Log.Error("ModuleLoader fail: 'Module' is null @" + gameObject.name, null, this);
                return;
            }

            // Only one instance at a time; callers must Unload before adding another.
            if (Instance)
            {
                return;
            }

            var obj = InstantiateModule(go);
            if (!obj)
            {
                Log.Error("ModuleLoader fail: Couldn't instantiate module @" + gameObject.name, null, this);
                return;
            }
            // Changing transform.parent keeps the world pose and rewrites the local values. Saving
            // and restoring them places the module at its prefab-local offset under the new
            // parent.
            var prevLocPoss = obj.transform.localPosition;
            var prevLocRotation = obj.transform.localEulerAngles;
            var prevLocScale = obj.transform.localScale;

            switch (AddModuleType)
            {
                case AddModuleTypes.NearSelf:
                    {
                        obj.transform.parent = transform.parent;

                        // For NearSelf on a root-level loader there is no parent, so the loader's
                        // own layer is used.
                        if (SetLoaderLayer)
                            obj.gameObject.SetLayer(transform.parent != null ? transform.parent.gameObject.layer : gameObject.layer);

                        break;
                    }
                case AddModuleTypes.AsChild:
                    {
                        obj.transform.parent = transform;

                        if (SetLoaderLayer)
                            obj.gameObject.SetLayer(transform.gameObject.layer);
                        break;
                    }
                // Stays at the scene root where Instantiate created it, keeping its own layer.
                case AddModuleTypes.AsRoot:
                    {
                        break;
                    }
            }

            obj.transform.localPosition = prevLocPoss;
            obj.transform.localEulerAngles = prevLocRotation;
            obj.transform.localScale = prevLocScale;

            Instance = obj;

            OnModuleLoaded();

            if (ModuleLoaded != null)
                ModuleLoaded();

            if (!DestroyStubAfterLoad)
                return;

            // With AsChild the instance is a child of this object, so destroying the stub here
            // would destroy the instance too.
            if (AddModuleType == AddModuleTypes.AsChild && gameObject == Stub)
            {
                Debug.LogError("Cannot destroy module loader because it will destroy module instance");
                return;
            }
            Object.Destroy(Stub);
        }

        #region Bundles

        /// <summary>
        /// Requests the object named by BundleObjectName, after first detaching any earlier
        /// subscription so that only one callback is registered. If AppView.Bundles returns the
        /// object at once, OnObjectLoaded runs synchronously. Otherwise the name is stored, and
        /// OnObjectLoaded arrives later as the callback passed to GetOrWaitGameObject.
        /// </summary>
        protected void TryLoadBundle()
        {
            if (IsLoading)
            {
                UnsubscribeLoadingGameObject(_waitingBundleObject, OnObjectLoaded);
                _waitingBundleObject = null;
            }

            if (string.IsNullOrEmpty(BundleObjectName))
            {
                Log.Error("ModuleLoader: Cannot load bundle for empty BundleObjectName", null, gameObject);
                return;
            }

            if (!CanGetBundleForGameObject(BundleObjectName))
            {
                Log.Error(string.Format("ModuleLoader: Bundle for object {0} does not exist", BundleObjectName), null, gameObject);
                return;
            }

            var module = GetOrWaitGameObject(BundleObjectName, RiseLoadPriority, OnObjectLoaded);
            if (module)
            {
                OnObjectLoaded(module);
            }
            else
            {
                _waitingBundleObject = BundleObjectName;
            }
        }

        /// <summary>
        /// The next two hooks read BundleObjectName, RiseLoadPriority and OnObjectLoaded from the
        /// loader rather than from their arguments. SceneLoader overrides all three hooks to use
        /// the scene API.
        /// </summary>
        protected virtual void UnsubscribeLoadingGameObject(string objName, System.Action<GameObject> onLoaded)
        {
            AppView.Bundles.UnsubscribeLoadingGameObject(objName, OnObjectLoaded);
        }

        protected virtual bool CanGetBundleForGameObject(string objName)
        {
            return AppView.Bundles.CanGetBundleForGameObject(BundleObjectName);
        }

        protected virtual GameObject GetOrWaitGameObject(string objName, bool rise = false, System.Action<GameObject> onLoaded = null)
        {
            return AppView.Bundles.GetOrWaitGameObject(BundleObjectName, RiseLoadPriority, OnObjectLoaded);
        }

        /// <summary>
        /// Stores the result as ModuleTemplate, so a later Load reinstantiates it without another
        /// request. A null result is only logged.
        /// </summary>
        protected virtual void OnObjectLoaded(GameObject loadedObject)
        {
            _waitingBundleObject = null;

            ModuleTemplate = loadedObject;
            if (ModuleTemplate)
                AddModule(ModuleTemplate);
            else
                Log.ErrorFormat("ModuleLoader: Failed to load bundle object = {0}", BundleObjectName);
        }

        /// <summary>
        /// Only detaches the callback. Each caller decides whether to keep _waitingBundleObject for
        /// resuming.
        /// </summary>
        private void StopWaitForLoad()
        {
            if (LoadSource != LoadSources.RemoteBundle)
                return;

            if (IsLoading && AppView.Bundles != null) 
            {
                AppView.Bundles.UnsubscribeLoadingGameObject(_waitingBundleObject, OnObjectLoaded);
            }
        }

        /// <summary>
        /// Requests BundleObjectName again from scratch; any previous subscription is dropped
        /// inside TryLoadBundle.
        /// </summary>
        protected virtual void TryResumeDownLoad()
        {
            if (!IsLoading || LoadSource != LoadSources.RemoteBundle)
                return;

            // resume loading
            TryLoadBundle();
        }
        #endregion

        /// <summary>
        /// With destroyInstance false the object stays in the scene, but the loader no longer
        /// controls it.
        /// </summary>
        protected virtual void Unload(bool destroyInstance)
        {
            if (!Instance)
                return;

            if (destroyInstance) 
                Destroy(Instance);

            Instance = null;
        }
    }
}
