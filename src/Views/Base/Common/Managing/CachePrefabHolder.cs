/*
 * Registers itself in Awake as the FormManager's prefab manager and logs an error if one is
 * already set. It then makes one inactive clone of each prefab flagged NeedPreInstantiate and
 * parents the clone under itself. Lookups match a path's string hash against each item's Id. A
 * clone is handed out through GetInstance, marked in use, and returned through DerstoyInstance,
 * which only deactivates it so it can be reused. Activation and deactivation go through an
 * IGentlyDisabler on the instance when one exists.
 */
using System;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.Views.NGUI.Controls.MainScene.Navigation;
using UnityEngine;


namespace Assets.Views.Base.Common.Managing {
    public class CachePrefabHolder : MonoBehaviour, IFormPrefabManager {
        [Serializable]
        public class PrefabItem {
            [HideInInspector]
            public int Id;
            public GameObject Prefab;
            public bool NeedPreInstantiate;
            [NonSerialized]
            [HideInInspector]
            public GameObject PreInstantiatedPrefab;
            public bool PreInstantiatedUsedNow;
        }

        public PrefabItem[] Prefabs;

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);


        protected void Awake() {
            if (FormManager.PrefabManager != null)
                Log.Error("Double instance!");

            // The newest holder always takes the slot, and OnDestroy clears the slot without
            // checking which holder owns it.
            FormManager.PrefabManager = this;

            PreInstantiating();
        }

        protected void OnDestroy() {
            FormManager.PrefabManager = null;
        }

        private void PreInstantiating() {
            foreach (var itemm in Prefabs) {
                if (itemm.Prefab && itemm.NeedPreInstantiate) {
                    // The prefab is switched off briefly so that the clone is created inactive;
                    // the prefab's own active flag is then restored.
                    var activeInInspector = itemm.Prefab.activeSelf;

                    itemm.Prefab.SetActive(false);
                    itemm.PreInstantiatedPrefab = Instantiate(itemm.Prefab);

                    if (itemm.PreInstantiatedPrefab) {
                        itemm.PreInstantiatedPrefab.SetActive(false);
                        itemm.PreInstantiatedPrefab.transform.parent = gameObject.transform;
                    }

                    itemm.Prefab.SetActive(activeInInspector);
                }
            }
        }

        private PrefabItem FindItem(string path) {
            // An item is found only if its Id equals the path's GetHashCode value; with no match,
            // every caller returns null.
            var id = path.GetHashCode();
            return Prefabs.FirstOrDefault(item => item.Id == id);
        }

        public GameObject GetPrefab(string path) {
            var item = FindItem(path);
            return item == null ? null : item.Prefab;
        }


        public GameObject GetInstance(string path) {
            var item = FindItem(path);
            // A clone that is already handed out yields null rather than a second copy.
            if (item == null || item.PreInstantiatedUsedNow)
                return null;

            item.PreInstantiatedUsedNow = true;
            return item.PreInstantiatedPrefab;
        }

        public GameObject GetInstanceOrPrefab(string path) {
            var item = FindItem(path);
            if (item == null)
                return null;

            // A free clone is returned here without being marked in use; otherwise the prefab
            // itself is returned.
            if (item.PreInstantiatedPrefab && !item.PreInstantiatedUsedNow) return item.PreInstantiatedPrefab;

            return item.Prefab;
        }

        public bool IsHaveInstance(GameObject instance) {
            PrefabItem dummy;
            return IsHaveInstance(instance, out dummy);
        }

        public bool IsHaveInstance(GameObject instance, out PrefabItem item) {
            item = null;

            if (!instance)
                return false;

            // The match is by reference to the pre-instantiated clone, so prefabs and other
            // instances are not found.
            foreach (var prefabItem in Prefabs) {
                if (prefabItem.PreInstantiatedPrefab != instance)
                    continue;
                item = prefabItem;
                return true;
            }

            return false;
        }

        public void ActivateInstance(GameObject instance) {
            var disabler = instance.GetComponent(typeof(IGentlyDisabler)) as IGentlyDisabler;
            if (disabler != null) {
                disabler.EnableGently();
                // Gentle enabling alone may leave the object inactive, so it is activated as well.
                if (!instance.activeSelf)
                    instance.SetActive(true);
                return;
            }

            instance.SetActive(true);
        }

        public void DiactivateInstance(GameObject instance) {
            var disabler = instance.GetComponent(typeof(IGentlyDisabler)) as IGentlyDisabler;
            // With a disabler, the object is only hidden gently and stays active.
            if (disabler != null) {
                disabler.DisableGently();
                return;
            }

            instance.SetActive(false);
        }

        /// <summary>
        /// Returns false for any object that is not one of this holder's clones. A clone is
        /// deactivated and flagged free for the next GetInstance call.
        /// </summary>
        public bool DerstoyInstance(GameObject instance) {
            PrefabItem item;
            var found = IsHaveInstance(instance, out item);

            if (!found)
                return false;

            DiactivateInstance(instance);
            item.PreInstantiatedUsedNow = false;
            return true;
        }
    }
}
