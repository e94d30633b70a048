/*
 * Loads content named by a bound text value from asset bundles: a GameObject prefab instantiated
 * under Container, or otherwise a texture shown on the UITexture. Each new value resets the view
 * to its default texture with Container hidden, removes load callbacks for the previous name,
 * parses the object name out of the text and asks AppView.Bundles for it. Results that arrive at
 * once or later go through OnLoadObject or OnLoadTexture, which replace earlier content and hide
 * Loader.
 */
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Views.Base.Common.Bindings;
using Assets.Views.Base.Common.Managing;
using UnityEngine;

namespace Assets.Views.Base.Common.Bundles
{
    public class BundleLoaderBinding : TextBinding
    {
        public GameObject Container;
        public UITexture Texture;
        public GameObject Loader;
        /// <summary>
        /// The object name currently requested. Unsubscribe uses it to drop callbacks for a load
        /// that is still pending.
        /// </summary>
        private string _objectInBundleName;
        private Texture _defaultTexture;
        public bool HorizontalAnchors;
        public bool VerticalAnchors;
        public bool DisableObjectLoading;
        public bool DisableTextureLoading;
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        protected override void OnAwake()
        {
            // Captured before any bundle texture replaces it, so ApplyNewValue can restore it on
            // every change.
            if (Texture != null)
                _defaultTexture = Texture.mainTexture;
            base.OnAwake();
        }

        protected override void ApplyNewValue(string newValue)
        {
            if (DisableObjectLoading && DisableTextureLoading)
                return;
            // Cleared first so earlier content isn't shown while the new one loads.
            if (Texture)
                Texture.mainTexture = _defaultTexture;
            if (Container)
                Container.SetActive(false);
            LoadPrefab(newValue);
        }

        public void LoadPrefab(string targetName)
        {
            // Must run before the name is reset, since it removes callbacks registered under the
            // previous name. Otherwise a late load of the old object could overwrite the new one.
            Unsubscribe();

            _objectInBundleName = null;

            string bundleName = null;

            if (string.IsNullOrEmpty(targetName))
            {
                return;
            }
            // Examples: "x#a$b$c" takes "a$b$c" after the first '#', and its third '$' piece gives
            // "c"; "a$b$c" gives "c" directly; "logo" is used as the name itself. Fewer than three
            // '$' pieces leave the name empty, which ends in an error log.
            if (targetName.Contains("#"))
            {
                string[] splits = targetName.Split('#');
                bundleName = splits[1];
            }
            else if (targetName.Contains("$"))
            {
                bundleName = targetName;
            }
            else
            {
                _objectInBundleName = targetName;
            }

            if (!string.IsNullOrEmpty(bundleName))
            {
                var splits = bundleName.Split('$');
                if (splits.Length >= 3)
                {
                    _objectInBundleName = splits[2];
                }
            }

            if (!string.IsNullOrEmpty(_objectInBundleName))
            {
                bool canLoadGameObject = AppView.Bundles.CanGetBundleForGameObject(_objectInBundleName);
                bool canLoadTexture = AppView.Bundles.CanGetBundleForTexture2D(_objectInBundleName);

                // A GameObject is preferred when both kinds are available for the name. A non-null
                // result is applied at once; otherwise the OnLoadObject callback passed in is left
                // to deliver it.
                if (!DisableObjectLoading && canLoadGameObject)
                {
                    GameObject prefab = AppView.Bundles.GetOrWaitGameObject(_objectInBundleName, rise: true, onLoaded: OnLoadObject);
                    if (prefab)
                        OnLoadObject(prefab);
                }
                else if (!DisableTextureLoading && canLoadTexture)
                {
                    Texture texture = AppView.Bundles.GetOrWaitTexture(_objectInBundleName, rise: true, onLoaded: OnLoadTexture);
                    if (texture)
                        OnLoadTexture(texture);
                }
                else if (!ContextUpdating)
                {
                    Log.Error("Cannot load bundle for object = " + _objectInBundleName, null, gameObject);
                }
            }
            else if (!ContextUpdating)
            {
                Log.Error("Cannot load bundle for unknown object name!", null, gameObject);
            }
        }

        private void Unsubscribe()
        {
            if (string.IsNullOrEmpty(_objectInBundleName))
            {
                return;
            }

            AppView.Bundles.UnsubscribeLoadingGameObject(_objectInBundleName, OnLoadObject);
            AppView.Bundles.UnsubscribeLoadingTexture(_objectInBundleName, OnLoadTexture);
        }

        private void OnLoadObject(GameObject prefab)
        {
            if (!Container)
                return;

            // Remove previously loaded objects.
            foreach (Transform t in Container.transform)
            {
                if (t.gameObject != Container)
                    Destroy(t.gameObject);
            }

            var instance = Container.AddChildWithInit(prefab);
            Container.SetActive(true);

            // Loader is hidden only for a real prefab, so a null result keeps it visible.
            if (Loader != null && prefab != null)
                Loader.SetActive(false);

            if (instance && (HorizontalAnchors || VerticalAnchors))
            {
                UIWidget widget = instance.GetComponent<UIWidget>();
                if (!widget) return;

                // Stretches the widget to the container's left and right edges with zero offset.
                // The vertical case does the same for top and bottom.
                if (HorizontalAnchors)
                {
                    widget.leftAnchor.target = Container.transform;
                    widget.leftAnchor.absolute = 0;
                    widget.rightAnchor.target = Container.transform;
                    widget.rightAnchor.absolute = 0;
                }

                if (VerticalAnchors)
                {
                    widget.topAnchor.target = Container.transform;
                    widget.topAnchor.absolute = 0;
                    widget.bottomAnchor.target = Container.transform;
                    widget.bottomAnchor.absolute = 0;
                }
            }
        }

        private void OnLoadTexture(Texture texture)
        {
            if (Container)
            {
                // Remove previously loaded objects.
                foreach (Transform t in Container.transform)
                {
                    if (t.gameObject != Container)
                        Destroy(t.gameObject);
                }
            }
            // Container is not reactivated here; the texture is shown on the UITexture instead.
            if (Texture)
                Texture.mainTexture = texture;

            if (Loader != null && texture != null)
                Loader.SetActive(false);
        }
    }
}
