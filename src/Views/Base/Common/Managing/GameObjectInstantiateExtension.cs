/*
 * Extension helpers that instantiate a prefab and attach it under an optional parent. Attaching
 * copies the parent's layer and can reset the local transform. A caller's callback then runs, and
 * InstantiateInitController.InitAndClear follows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Base.Common.Managing {
    public static class GameObjectInstantiateExtension {
        private static readonly List<SetLayerIgnoreModifier> IgnoreModifiersCache = new List<SetLayerIgnoreModifier>();

        public static GameObject InstantiateWithInit(this GameObject prefab, Action<GameObject> preInitCallback = null) {
            // Passing a null parent skips parenting and layer copying, so only the transform reset
            // applies.
            return AddChildWithInit(null, prefab, preInitCallback);
        }

        public static void AddChildInstance(this GameObject parent, GameObject instance, bool resetChild = true) {
            if(parent) {
                instance.transform.parent = parent.transform;                
                instance.SetLayer(parent.layer);
            }

            if(resetChild) {
                var tr = instance.transform;
                tr.localPosition = Vector3.zero;
                tr.localRotation = Quaternion.identity;
                tr.localScale = Vector3.one;
            }
        }

        public static GameObject AddChildWithInit(this GameObject parent, GameObject prefab, Action<GameObject> preInitCallback = null, bool resetChild = true) {
            if(!prefab)
                throw new ArgumentNullException("prefab");

            // A missing prefab or a failed clone throws instead of returning null.
            var go = UnityEngine.Object.Instantiate(prefab) as GameObject;
            if(!go)
                throw new NullReferenceException("AddChildWithInit: Can't Instantiate!");
            
            parent.AddChildInstance(go, resetChild);

            if(preInitCallback != null)
                preInitCallback(go);

            // The callback runs before InitAndClear, so it can set up the object before pending
            // init calls run.
            InstantiateInitController.InitAndClear();
            return go;
        }

        public static void SetLayer(this GameObject thisObj, int layer)
        {
            // The shared list is cleared on each call, including recursive calls. An object with
            // any SetLayerIgnoreModifier keeps its layer. If the first modifier has Recursively
            // set, its children are skipped too; otherwise they are still updated.
            IgnoreModifiersCache.Clear();
            thisObj.GetComponents(IgnoreModifiersCache);
            if (IgnoreModifiersCache.Count == 0)
                thisObj.layer = layer;

            if (IgnoreModifiersCache.Count > 0 && IgnoreModifiersCache[0].Recursively)
                return;

            foreach (Transform child in thisObj.transform) {
                SetLayer(child.gameObject, layer);
            }
        }

        public static T GetOrAddComponent<T> (this GameObject go) where T : Component {
            if (!go)
                return null;

            var component = go.GetComponent<T>();
            // A missing GameObject gives null; an existing component is reused rather than
            // duplicated.
            return component != null ? component : go.AddComponent<T>();
        }
    }
}
