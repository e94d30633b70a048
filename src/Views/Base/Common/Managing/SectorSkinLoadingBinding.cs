/*
 * A text binding that shows a skin object named by the bound value. It reuses objects from an
 * InstantiatedPrefabsPool in its parents and falls back to a ModuleLoader. For each value it stops
 * the loader's pending work and builds the name as ModuleLoaderBinding does, then asks the pool
 * for a free object. If it gets a live one, the object is put under this transform at the origin
 * and activated, its SpriteRenderer is published, its bindings are enabled and it becomes the HSV
 * target. Otherwise the binding shows Stub, creates a new pool item and loads through the loader
 * without destroying the previous instance; ModuleLoaded later fills that item.
 */
using Assets.Views.NGUI.Controls;
using Assets.Views.NGUI.Extensions.Buttons;

namespace Assets.Views.Base.Common.Managing
{
    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.Views.Base.Common.Bindings;
    using UnityEngine;

    public class SectorSkinLoadingBinding : TextBinding
    {
        public ButtonPressHsv PressHsv;
        public ModuleLoader Loader;
        public GameObject Stub;
        public bool AllowLoadLocalResources;
        public string ResourcesPath;

        /// <summary>
        /// Valid only after a value has created _currentItem; before that the getter throws
        /// NullReferenceException.
        /// </summary>
        public GameObject CurrenttSkin
        {
            get { return _currentItem.Object; }
        }

        public readonly Property<SpriteRenderer> CurrentSkinSprite = new Property<SpriteRenderer>();

        private InstantiatedPrefabsPool _pool;
        private InstantiatedPrefabsPool.CachedItem _currentItem;
        
        protected override void OnAwake()
        {
            if (Loader == null)
            {
                Loader = GetComponent<ModuleLoader>();
            }
            if (Loader != null && Loader.LoadType != ModuleLoader.LoadTypes.OnDemand)
            {
                Debug.LogWarning("ModuleLoaderBinding can't use current ModuleLoader! LoadType must be OnDemand!");
            }
        }

        /// <summary>
        /// The pool is searched once and cached. If the pool or the loader is missing, the method
        /// returns before attaching the handler and before base.Bind.
        /// </summary>
        protected override void Bind()
        {
            if (_pool == null)
                _pool = gameObject.GetComponentInParent<InstantiatedPrefabsPool>();
            if (_pool == null)
            {
                Debug.LogWarning("ModuleLoaderBinding. Prefabs pool not found!");
                return;
            }
            if (Loader == null)
            {
                Debug.LogWarning("ModuleLoaderBinding. Module loader script not found!");
                return;
            }

            Loader.ModuleLoaded += ModuleLoaded;

            base.Bind();
        }

        protected override void Unbind()
        {
            base.Unbind();

            Loader.ModuleLoaded -= ModuleLoaded;
        }

        /// <summary>
        /// Fires for the load started at the end of ApplyNewValue and moves Loader.Instance into
        /// the item created there. The next LoadOnDemand(false) only forgets that instance, so the
        /// object stays with the item.
        /// </summary>
        private void ModuleLoaded()
        {
            if (_currentItem != null)
            {
                _currentItem.Object = Loader.Instance;
                _currentItem.Object.transform.localPosition = Vector3.zero;
                CurrentSkinSprite.Set(_currentItem.Object.GetComponent<SpriteRenderer>());
                _currentItem.EnableBindings();
                AddHsvHandler();
            }
            if (Stub)
                Stub.SetActive(false);
        }

        protected override bool ApplyFormatForEmptyStrings { get { return false; } }
        protected override void ApplyNewValue(string newValue)
        {
            if (string.IsNullOrEmpty(newValue))
                return;

            // Cancels any request for the previous value before it can complete into the new item.
            Loader.StopLoadOnDemand();

            var shouldLoadAsBundle = AppView.Bundles.CanGetBundleForGameObject(newValue);

            var bundleObjectName = AllowLoadLocalResources && !shouldLoadAsBundle ? ResourcesPath + newValue : newValue;
            // The previous item is passed along with the new key.
            _currentItem = _pool.GetFreeObject(bundleObjectName, _currentItem);
            GameObject freeObject;

            if (_currentItem != null && _currentItem.Object)
            {
                if (Stub)
                    Stub.SetActive(false);
                freeObject = _currentItem.Object;
                freeObject.transform.parent = transform;
                freeObject.transform.localPosition = Vector3.zero;
                freeObject.SetActive(true);
                CurrentSkinSprite.Set(freeObject.GetComponent<SpriteRenderer>());
                _currentItem.EnableBindings();
                AddHsvHandler();
            }
            else
            {
                if (Stub)
                    Stub.SetActive(true);
                if (shouldLoadAsBundle)
                {
                    Loader.LoadSource = ModuleLoader.LoadSources.RemoteBundle;
                }
                else if (AllowLoadLocalResources)
                {
                    Loader.LoadSource = ModuleLoader.LoadSources.LocalResource;
                }
                else
                {
                    if (!ContextUpdating)
                    {
                        Debug.LogError("Couldn't load object " + bundleObjectName);
                    }
                    return;
                }

                // Created before loading so that ModuleLoaded has an item to fill when the
                // instance arrives.
                _currentItem = new InstantiatedPrefabsPool.CachedItem {Key = bundleObjectName};
                Loader.BundleObjectName = bundleObjectName;
                // The previous skin is not destroyed, so it stays in the scene.
                Loader.LoadOnDemand(destroyInstance: false);
            }
        }

        /// <summary>
        /// Only takes effect when both PressHsv and an HsvController on the current skin exist.
        /// </summary>
        private void AddHsvHandler()
        {
            if (!PressHsv)
                return;
            var hsvHandler = _currentItem.Object.GetComponent<HsvController>();
            if (!hsvHandler)
                return;
            PressHsv.Target = hsvHandler;
        }
    }
}
