/*
 * Extension methods for creating prefab instances. AddChildWithInit instantiates, optionally
 * parents and resets the copy, runs a caller callback, and then flushes InstantiateInitController.
 * InstantiateWithInit follows the same path with no parent. SetLayer spreads a layer through a
 * hierarchy but honours SetLayerIgnoreModifier.
 */
using System;

using UnityEngine;

namespace Assets.Views.Base.Common.Initialization
{
    public static class GameObjectInstantiateExtension
    {
        public static GameObject InstantiateWithInit(
            this GameObject prefab,
            Action<GameObject> preInitCallback = null)
        {
            return AddChildWithInit(null, prefab, preInitCallback);
        }

        public static void AddChildInstance(this GameObject parent, GameObject instance, bool resetChild = true)
        {
            // A null parent, as passed by InstantiateWithInit, skips parenting and layering. The
            // transform can still be reset.
            if (parent)
            {
                instance.transform.parent = parent.transform;
                SetLayer(instance, parent.layer);
            }

            if (resetChild)
            {
                var t = instance.transform;
                t.localPosition = Vector3.zero;
                t.localRotation = Quaternion.identity;
                t.localScale = Vector3.one;
            }
        }

        public static GameObject AddChildWithInit(
            this GameObject parent,
            GameObject prefab,
            Action<GameObject> preInitCallback = null,
            bool resetChild = true)
        {
            if (!prefab)
            {
                throw new ArgumentNullException("prefab");
            }

            var instance = UnityEngine.Object.Instantiate(prefab);
            if (!instance)
            {
                throw new NullReferenceException("AddChildWithInit: Can't Instantiate!");
            }

            parent.AddChildInstance(instance, resetChild);

            if (preInitCallback != null)
            {
                preInitCallback(instance);
            }

            // InstantiateInitBehaviour components add themselves to this controller in OnEnable
            // during Instantiate. The flush comes after parenting and the callback.
            InstantiateInitController.InitAndClear();

            return instance;
        }

        public static void SetLayer(this GameObject thisObj, int layer)
        {
            var ignoreComponent = thisObj.GetComponent<SetLayerIgnoreModifier>();
            if (!ignoreComponent)
            {
                thisObj.layer = layer;
            }

            // A modifier with Recursively shields its whole subtree. Without Recursively, only the
            // object itself keeps its layer and its children are still visited.
            if (ignoreComponent && ignoreComponent.Recursively)
            {
                return;
            }

            foreach (Transform child in thisObj.transform)
            {
                SetLayer(child.gameObject, layer);
            }
        }

        public static T GetOrAddComponent<T>(this GameObject go)
            where T : Component
        {
            // A missing or destroyed object yields null.
            if (!go)
            {
                return null;
            }

            var res = go.GetComponent<T>();
            if (res == null)
            {
                res = go.AddComponent<T>();
            }

            return res;
        }
    }
}
