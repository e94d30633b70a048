/*
 * Maps a bound property to a Vector3 for position-like bindings. UpdateGetter tries Vector3,
 * Vector2, Transform, Texture2D, Component and GameObject in turn and wraps the first exact match
 * so that it yields a vector. UpdateSetter covers the same kinds except Texture2D, moving the
 * target's transform for the object types. The closures fetch the target object on every call, so
 * a property that later points to another object is followed without rebinding. A null target
 * reads as Vector3.zero, and writes to it are skipped.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.Core.Helpers
{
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
            Func<Vector2> vector2Getter;
            if (TryCreateGetter(p, out vector2Getter))
            {
                // Unity's implicit Vector2 to Vector3 conversion sets z to 0.
                _getter = () => vector2Getter();
                return true;
            }
            Func<Transform> transformGetter;
            // Branches match on exact nested type, so a Transform property lands here and never in
            // the Component branch below.
            if (TryCreateGetter(p, out transformGetter))
            {
                _getter = () =>
                {
                    Transform target = transformGetter();
                    return target != null ? target.position : Vector3.zero;
                };
                return true;
            }
            Func<Texture2D> textureGetter;
            if (TryCreateGetter(p, out textureGetter))
            {
                _getter = () =>
                {
                    Texture2D texture = textureGetter();
                    // A texture yields its pixel size, e.g. a 256 by 128 texture reads as (256,
                    // 128, 0).
                    return texture != null ? new Vector3(texture.width, texture.height, 0) : Vector3.zero;
                };
                return true;
            }
            Func<Component> componentGetter;
            if (TryCreateGetter(p, out componentGetter))
            {
                _getter = () =>
                {
                    Component component = componentGetter();
                    // position is the world-space position of the component's transform, not its
                    // local position.
                    return component != null ? component.transform.position : Vector3.zero;
                };
                return true;
            }
            Func<GameObject> gameObjectGetter;
            if (TryCreateGetter(p, out gameObjectGetter))
            {
                _getter = () =>
                {
                    GameObject go = gameObjectGetter();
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
            Action<Vector2> vector2Setter;
            if (TryCreateSetter(p, out vector2Setter))
            {
                // The implicit Vector3 to Vector2 conversion drops z, so only x and y reach the
                // property.
                _setter = v => vector2Setter(v);
                return true;
            }
            // Object-typed properties are not replaced: the setter reads the current object
            // through a getter and moves its transform, so no property setter is needed.
            Func<Transform> transformGetter;
            if (TryCreateGetter(p, out transformGetter))
            {
                _setter = v =>
                {
                    Transform target = transformGetter();
                    if (target != null)
                    {
                        target.position = v;
                    }
                };
                return true;
            }
            Func<Component> componentGetter;
            if (TryCreateGetter(p, out componentGetter))
            {
                _setter = v =>
                {
                    Component component = componentGetter();
                    if (component != null)
                    {
                        component.transform.position = v;
                    }
                };
                return true;
            }
            Func<GameObject> gameObjectGetter;
            if (TryCreateGetter(p, out gameObjectGetter))
            {
                _setter = v =>
                {
                    GameObject go = gameObjectGetter();
                    if (go != null)
                    {
                        go.transform.position = v;
                    }
                };
                return true;
            }
            // Texture2D has no branch here, so a texture binding stays read-only.
            return false;
        }
    }
}
