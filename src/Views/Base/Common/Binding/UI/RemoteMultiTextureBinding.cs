/*
 * Shows one texture, chosen from several values, on the UITexture of this object. The texture
 * comes from the item's local texture or, failing that, from the app's bundle system. SetNewValue
 * stores the item and sends an item without a local texture through CheckInBundles. CheckInBundles
 * first looks for an already loaded texture, and otherwise subscribes OnTextureDownloaded and
 * waits. The _downloading flag marks a pending wait, so OnDisable can unsubscribe and OnEnabled
 * can retry, and OnLoaded hides the Loader, assigns the texture and applies the item's size.
 */
using System.Reflection;
using Assets.Dependencies.Logging;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.UI
{
    public class RemoteMultiTextureBinding : MultiValueBinding<RemoteMultiTextureBinding.RemoteTextureItem>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [System.Serializable]
        public class RemoteTextureItem
        {
            public Texture2D LocalTexture;
            public string BundleObjectName;
            public Vector2 Size;
        }

        public GameObject Loader;
        private UITexture _target;
        private RemoteTextureItem _currentValue;
        private bool _downloading;

        protected override void OnAwake()
        {
            _target = GetComponent<UITexture>();
            base.OnAwake();
        }

        protected override void SetNewValue(RemoteTextureItem value)
        {
            // A null value is ignored, so the previous texture stays on screen.
            if (value == null)
                return;

            _currentValue = value;

            if (value.LocalTexture)
            {
                OnLoaded();
            }
            else
            {
                CheckInBundles();
            }
        }

        protected override void OnEnabled()
        {
            if (_downloading) CheckInBundles();
        }
        
        protected void OnDisable()
        {
            // Unsubscribes while disabled but leaves _downloading set, so OnEnabled looks in the
            // bundles again.
            if (_downloading) AppView.Bundles.UnsubscribeLoadingTexture(_currentValue.BundleObjectName, OnTextureDownloaded, null);
        }

        private void CheckInBundles()
        {
            if (CheckIfLoadedFromBundle()) return;
            var relativeUrl = _currentValue.BundleObjectName;
            if (string.IsNullOrEmpty(relativeUrl))
            {
                Log.Error("RemoteMultiTextureBinding cannot load remote texture, names are empty!", null, gameObject);
                return;
            }
            
            if (AppView.Bundles.CanGetBundleForTexture2D(relativeUrl))
            {
                _downloading = true;
                var result = AppView.Bundles.GetOrWaitTexture(relativeUrl, true, OnTextureDownloaded, null);
                // A null result is logged as the start of a bundle load. A non-null result only
                // produces a warning and is not applied here.
                if (result == null)
                {
                    Log.InfoFormat("RemoteMultiTextureBinding starting loading bundle for object '{0}'", relativeUrl);
                }
                else
                {
                    Log.Warn("RemoteMultiTextureBinding Texture2D was loaded already but has tried to be downloaded");
                }
            }
            else
            {
                Log.ErrorFormat("RemoteMultiTextureBinding Couldn't get '{0}' Texture2D from bundle", relativeUrl);
            }
        }

        private bool CheckIfLoadedFromBundle()
        {
            // The flag is cleared first, so a failed lookup leaves it false unless CheckInBundles
            // sets it again.
            _downloading = false;
            Texture textureFromBundle = AppView.Bundles.GetTexture(_currentValue.BundleObjectName);
            if (!textureFromBundle) return false;
            // The bundle texture is stored on the item itself, so selecting the same item again
            // takes the local path in SetNewValue.
            _currentValue.LocalTexture = textureFromBundle as Texture2D;
            OnLoaded();
            return true;
        }

        private void OnTextureDownloaded(Texture tex)
        {
            // The texture argument is not used; the texture is read back from the bundle system
            // instead.
            _downloading = false;
            if (_currentValue == null)
                return;
            CheckIfLoadedFromBundle();
        }

        private void OnLoaded()
        {
            _downloading = false;
            if (_currentValue == null || _target == null)
                return;
            if (Loader != null)
                Loader.SetActive(false);

            _target.mainTexture = _currentValue.LocalTexture;
            var width = (int)_currentValue.Size.x;
            var height = (int)_currentValue.Size.y;
            // Only a Size of zero on both axes keeps the widget's current dimensions. A size such
            // as (0, 50) is still applied.
            if (width == 0 && height == 0)
                return;
            _target.SetDimensions(width, height);
        }
    }
}
