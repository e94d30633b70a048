/*
 * Keeps deactivated prefab instances in per-key stacks so they can be reused instead of
 * instantiated again. GetFreeObject first parks the item the caller is giving back: it disables
 * the item's bindings, deactivates it and reparents it under PrefabsHolder or this object. It then
 * pops the most recently parked item for the requested key. A null result means the caller has to
 * create a new instance.
 */
using System.Collections.Generic;
using Assets.Views.Base.Common.Binding.Core;
using UnityEngine;

namespace Assets.Views.Base.Controls
{
    public class InstantiatedPrefabsPool : MonoBehaviour
    {
        #region Fields (private)

        private readonly Dictionary<string, List<CachedItem>> _prefabs = new Dictionary<string, List<CachedItem>>();

        #endregion

        #region Public

        public GameObject PrefabsHolder;

        #endregion


        protected void Start()
        {
            if (!PrefabsHolder)
            {
                Debug.LogWarning("InstantiatedPrefabsPool. PrefabsHolder not found, current transform will use instead.");
            }
        }

        #region Public

        public CachedItem GetFreeObject(string key, CachedItem used)
        {
            // An item without a key, or whose object is gone, is not parked, though an empty list
            // may still be created for its key.
            if (used != null && !string.IsNullOrEmpty(used.Key))
            {
                var usedKey = used.Key;
                List<CachedItem> items;
                if (!_prefabs.TryGetValue(usedKey, out items))
                {
                    items = new List<CachedItem>();
                    _prefabs[usedKey] = items;
                }
                var usedObject = used.Object;
                if (usedObject != null)
                {
                    used.DisableBindings();
                    usedObject.SetActive(false);
                    usedObject.transform.parent = PrefabsHolder != null ? PrefabsHolder.transform : transform;
                    items.Add(used);
                }
            }

            List<CachedItem> list;
            // Items are taken last-in, first-out, so when the returned item's key equals the
            // requested key, that same item comes straight back.
            if (!_prefabs.TryGetValue(key, out list) || list == null || list.Count == 0)
            {
                return null;
            }
            var lastIndex = list.Count - 1;
            var item = list[lastIndex];
            list.RemoveAt(lastIndex);
            return item;
        }

        #endregion

        public class CachedItem
        {
            #region Fields (public)

            public string Key;
            public GameObject Object;
            public NguiBaseBinding[] Bindings;

            #endregion

            #region Public

            public void EnableBindings()
            {
                if (Object == null)
                {
                    return;
                }
                // The component array is cached on first use, so bindings added to the object
                // later are not enabled or disabled here.
                var bindings = Bindings ?? (Bindings = Object.GetComponents<NguiBaseBinding>());
                for (int i = 0; i < bindings.Length; i++)
                {
                    bindings[i].enabled = true;
                    bindings[i].UpdateContext();
                }
            }

            public void DisableBindings()
            {
                if (!Object)
                {
                    return;
                }
                var bindings = Bindings ?? (Bindings = Object.GetComponents<NguiBaseBinding>());
                for (int i = 0; i < bindings.Length; i++)
                {
                    bindings[i].enabled = false;
                    bindings[i].ClearBinding();
                }
            }

            #endregion
        }

    }
}
