/*
 * Pool of inactive GameObject instances grouped by string key. GetFreeObject does two jobs in one
 * call. It first returns the caller's used item to the pool under that item's own Key: it disables
 * the item's bindings, deactivates it and reparents it under PrefabsHolder, or under this
 * transform when none is set. It then removes and returns the most recently stored item for the
 * requested key. A null result means nothing is pooled for that key, and the caller has to create
 * an instance. A returned item is still inactive with its bindings disabled, and nothing here
 * reactivates it.
 */
using System.Collections.Generic;
using Assets.Views.Base.Common.Bindings.Core;
using UnityEngine;

namespace Assets.Views.NGUI.Controls
{
    public class InstantiatedPrefabsPool : MonoBehaviour
    {
        /// <summary>
        /// One pooled instance. Key names the pool list it goes back to.
        /// </summary>
        public class CachedItem
        {
			public string Key;
            public GameObject Object;
            public BaseBinding[] Bindings;

            public void EnableBindings()
            {
                if (Object == null)
                    return;

                // The binding components are looked up on first use and cached. Bindings added to
                // the object later are not picked up.
                BaseBinding[] bindings = Bindings ?? (Bindings = Object.GetComponents<BaseBinding>());

                for (int i = 0; i < bindings.Length; i++)
                {
                    bindings[i].enabled = true;
                    // Each binding is re-enabled and then asked to refresh its context, so it
                    // reflects the data of its new position.
                    bindings[i].UpdateContext();
                }
            }

            public void DisableBindings()
            {
                if (!Object)
                    return;

                BaseBinding[] bindings = Bindings ?? (Bindings = Object.GetComponents<BaseBinding>());

                for (int i = 0; i < bindings.Length; i++)
                {
                    bindings[i].enabled = false;
                    // Clearing each binding detaches the pooled object from its old data while it
                    // waits in the pool.
                    bindings[i].ClearBinding();
                }
            }
        }

        public GameObject PrefabsHolder;

        private readonly Dictionary<string, List<CachedItem>> _prefabs = new Dictionary<string, List<CachedItem>>();

        protected void Start()
        {
            if (!PrefabsHolder)
                Debug.LogWarning("InstantiatedPrefabsPool. PrefabsHolder not found, current transform will use instead.");
        }

		public CachedItem GetFreeObject(string key, CachedItem used)
        {
			// A used item with no Key is neither stored nor deactivated. One whose Object is gone
			// is dropped, although its key list is still created.
			if (used != null && !string.IsNullOrEmpty(used.Key))
			{
				string preKey = used.Key;
				List<CachedItem> usedItems;
				if (!_prefabs.TryGetValue(preKey, out usedItems))
				{
					usedItems = new List<CachedItem>();
					_prefabs[preKey] = usedItems;
				}

				GameObject usedInstance = used.Object;
				if (usedInstance != null)
				{
					used.DisableBindings();
					usedInstance.SetActive(false);
					usedInstance.transform.parent = PrefabsHolder != null ? PrefabsHolder.transform : transform;
					usedItems.Add(used);
				}
			}
            
            List<CachedItem> items;
            // When used and key name the same pool, the item just stored is popped straight back.
            // The caller then gets the same, now deactivated, object.
            if (!_prefabs.TryGetValue(key, out items) || items == null || items.Count == 0)
                return null;

            // Taking from the end makes the pool last-in, first-out and keeps removal cheap.
            int lastIndex = items.Count - 1;  
            CachedItem instance = items[lastIndex];
            items.RemoveAt(lastIndex);
            return instance;
        }
    }
}
