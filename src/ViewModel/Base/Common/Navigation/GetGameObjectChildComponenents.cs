/*
 * Finds the first component of a given type on a GameObject's direct children. Only the generic
 * form returns null for a missing or destroyed object; the Type form needs a live one.
 */
using UnityEngine;
using System;

namespace Assets.ViewModel.Base.Common.Navigation
{
    public static class GetGameObjectChildComponenents
    {
        public static T GetChildComponent<T>(this GameObject gameObject) where T : Component
        {
            if (!gameObject)
            {
                return null;
            }

            return gameObject.GetChildComponent(typeof(T)) as T;
        }

        public static Component GetChildComponent(this GameObject gameObject, Type type)
        {
            // Only immediate children are checked, in transform order, so the object itself and
            // deeper descendants are skipped.
            foreach (Transform child in gameObject.transform)
            {
                Component c = child.GetComponent(type);
                if (c != null)
                {
                    return c;
                }
            }

            return null;
        }
    }
}
