/*
 * A text binding that treats each new non-empty value as the name of a module and hands it to a
 * ModuleLoader. The value is loaded from a bundle when AllowLoadObject finds a bundled game object
 * or AllowLoad2dtexture finds a bundled texture. Otherwise it is loaded from Resources with
 * ResourcesPath prefixed, if local resources are allowed. If neither applies, the binding logs an
 * error unless ContextUpdating is set or LogLoadingErrors is off. LoadOnDemand does nothing unless
 * the loader's LoadType is OnDemand, which is why OnAwake warns about it.
 */
namespace Assets.Views.Base.Common.Managing
{
    using Assets.Views.Base.Common.Bindings;
    using UnityEngine;
    public class ModuleLoaderBinding : TextBinding
    {
        public ModuleLoader ModuleLoader;
        public bool AllowLoadObject = true;
        public bool AllowLoadLocalResources;
        public bool AllowLoad2dtexture;
        public bool DestroyInstanceOnUnload;
        public bool LogLoadingErrors = true;
        public string ResourcesPath;

        protected override void OnAwake()
        {
            if (ModuleLoader == null)
            {
                ModuleLoader = GetComponent<ModuleLoader>();
            }
            if (ModuleLoader != null && ModuleLoader.LoadType != Managing.ModuleLoader.LoadTypes.OnDemand)
            {
                Debug.LogWarning("ModuleLoaderBinding can't use current ModuleLoader! LoadType must be OnDemand!");
            }
        }

        protected override bool ApplyFormatForEmptyStrings { get { return true; } }
        protected override void ApplyNewValue(string newValue)
        {
            if (ModuleLoader == null || !ModuleLoader || string.IsNullOrEmpty(newValue))
                return;

            // && binds tighter than ||, so each flag gates only its own check.
            var shouldLoadAsBundle = AllowLoadObject && AppView.Bundles.CanGetBundleForGameObject(newValue)
                || AllowLoad2dtexture && AppView.Bundles.CanGetBundleForTexture2D(newValue);

            // The prefix is added only for local loads. For example, value "Chair" with
            // ResourcesPath "Items/" and no bundle gives "Items/Chair".
            var bundleObjectName = AllowLoadLocalResources && !shouldLoadAsBundle ? ResourcesPath + newValue : newValue;
            if (shouldLoadAsBundle)
            {
                // Clears the loader's previous template and pending request, so the new name is
                // fetched instead of the old object being reinstantiated.
                ModuleLoader.StopLoadOnDemand();
                ModuleLoader.LoadSource = Managing.ModuleLoader.LoadSources.RemoteBundle;
            }
            else if (AllowLoadLocalResources)
            {
                ModuleLoader.LoadSource = Managing.ModuleLoader.LoadSources.LocalResource;
            }
            else
            {
                if (!ContextUpdating && LogLoadingErrors)
                {
                    Debug.LogError("Couldn't load object " + bundleObjectName);
                }
                return;
            }

            ModuleLoader.BundleObjectName = bundleObjectName;
            ModuleLoader.LoadOnDemand(DestroyInstanceOnUnload);
        }
    }
}
