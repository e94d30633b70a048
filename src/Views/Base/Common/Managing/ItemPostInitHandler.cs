/*
 * Base for behaviours that initialize items supplied by an IItemPostInitProvider. The provider is
 * found in Awake, on the same object unless GetProvider is overridden. While enabled, the handler
 * initializes items the provider already has and then handles each new item through the
 * ItemPostInit event.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Managing {
    public abstract class  ItemPostInitHandler:MonoBehaviour {
        private IItemPostInitProvider _provider;

        protected ItemPostInitHandler() {
            
        }

        protected abstract void InitItem(GameObject go);

        protected void Awake() {
            _provider = GetProvider();
        }

        protected void OnEnable() {
            if(_provider != null) {
                // Existing items are processed before subscribing, on every enable, so items are
                // initialized again after a disable and re-enable.
                foreach(var existItem in _provider.GetExistingObjects()) {
                    InitItem(existItem);
                }

                _provider.ItemPostInit += InitItem;
            }
        }

        protected void OnDisable() {
            if(_provider != null) {
                _provider.ItemPostInit -= InitItem;
            }
        }

        protected virtual IItemPostInitProvider GetProvider() {
            return GetComponent(typeof(IItemPostInitProvider)) as IItemPostInitProvider;
        }
    }
}
