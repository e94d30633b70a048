using System;
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.Core.Helpers
{
    /// <summary>
    /// Reads vectors, transforms, components, game objects and textures as a Vector3, with
    /// Vector3.zero standing in for null targets.
    /// </summary>
    public class Vector3PropertyHelper : PropertiesHelper<Vector3>
    {
        private Action<Vector3> _setter;
        private Func<Vector3> _getter;

        public override Vector3 GetValue()
        {
            return _getter != null ? _getter() : Vector3.zero;
        }

        public override void SetValue(Vector3 val)
        {
            if (_setter != null)
            {
                _setter(val);
            }
        }

        public override bool UpdateGetter(Property p)
        {
            if (TryCreateGetter(p, out _getter))
            {
                return true;
            }
            Func<Vector2> res;
            if (TryCreateGetter(p, out res))
            {
                // Vector2 widens implicitly, with z set to 0.
                _getter = () => res();
                return true;
            }
            // Transform is tried before Component, so a Transform property takes this branch only
            // on an exact nested type match.
            Func<Transform> res2;
            if (TryCreateGetter(p, out res2))
            {
                _getter = () =>
                {
                    Transform go = res2();
                    return go != null ? go.position : Vector3.zero;
                };
                return true;
            }
            Func<Texture2D> res3;
            if (TryCreateGetter(p, out res3))
            {
                _getter = () =>
                {
                    Texture2D texture = res3();
                    // A texture reads as its size in pixels, e.g. a 256x128 texture gives (256,
                    // 128, 0).
                    return texture != null ? new Vector3(texture.width, texture.height, 0) : Vector3.zero;
                };
                return true;
            }
            Func<Component> res4;
            if (TryCreateGetter(p, out res4))
            {
                _getter = () =>
                {
                    Component component = res4();
                    return component != null ? component.transform.position : Vector3.zero;
                };
                return true;
            }
            Func<GameObject> res5;
            if (TryCreateGetter(p, out res5))
            {
                _getter = () =>
                {
                    GameObject go = res5();
                    return go != null ? go.transform.position : Vector3.zero;
                };
                return true;
            }
            return false;
        }

        public override bool UpdateSetter(Property p)
        {
            if (TryCreateSetter(p, out _setter))
            {
                return true;
            }
            Action<Vector2> res;
            if (TryCreateSetter(p, out res))
            {
                // The implicit Vector3 to Vector2 conversion drops z.
                _setter = v => res(v);
                return true;
            }
            // For object types the property itself is never set; the referenced object is moved
            // instead, so these branches build a getter.
            Func<Transform> res2;
            if (TryCreateGetter(p, out res2))
            {
                _setter = v =>
                {
                    Transform go = res2();
                    // A null target makes the write a silent no-op.
                    if (go != null)
                    {
                        go.position = v;
                    }
                };
                return true;
            }
            Func<Component> res3;
            if (TryCreateGetter(p, out res3))
            {
                _setter = v =>
                {
                    Component component = res3();
                    if (component != null)
                    {
                        component.transform.position = v;
                    }
                };
                return true;
            }
            Func<GameObject> res4;
            if (TryCreateGetter(p, out res4))
            {
                _setter = v =>
                {
                    GameObject go = res4();
                    if (go != null)
                    {
                        go.transform.position = v;
                    }
                };
                return true;
            }
            return false;
        }
    }
}
