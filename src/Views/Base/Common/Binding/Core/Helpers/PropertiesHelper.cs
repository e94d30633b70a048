/*
 * Defines the getter and setter contract that bindings use to adapt a resolved Property to the
 * value type they show, plus the typed lookups the concrete helpers build on. Getters accept a
 * Property<T> whose nested type is exactly the requested type, or a NotFoundProperty converted to
 * it. Setters accept only the former, so unresolved paths are never written.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.Views.Base.Common.Binding.Core.Helpers
{
    public abstract class PropertiesHelper
    {
        public abstract bool UpdateGetter(Property p);

        public abstract bool UpdateSetter(Property p);

        /// <summary>
        /// Unlike TryCreateGetter, a NotFoundProperty is converted whatever its nested type; any
        /// other property still needs an exact nested-type match before the cast.
        /// </summary>
        public static bool TryGetProperty<T>(Property p, out Property<T> result)
        {
            if (p != null)
            {
                var pp = p as NotFoundProperty;
                if (pp != null)
                {
                    result = pp.Convert<T>();
                    return result != null;
                }
                if (p.GetNestedType() == typeof(T))
                {
                    result = p as Property<T>;
                    return result != null;
                }
            }
            result = null;
            return false;
        }
    }

    public abstract class PropertiesHelper<T> : PropertiesHelper
    {
        public abstract T GetValue();

        public abstract void SetValue(T val);

        protected static bool TryCreateGetter<TParam> (Property p, out Func<TParam> getter)
        {
            // The comparison is exact type equality, so a Transform property does not match a
            // request for Component.
            if (p.GetNestedType() == typeof(TParam))
            {
                var pp = p as NotFoundProperty;
                var prop = pp != null ? pp.Convert<TParam>() : p as Property<TParam>;
                if (prop != null)
                {
                    // The closure captures the property, so each call reads its current Value
                    // rather than a snapshot.
                    getter = () => prop.Value;
                    return true;
                }
            }
            getter = null;
            return false;
        }

        protected static bool TryCreateSetter<TParam> (Property p, out Action<TParam> setter)
        {
            if (p != null && !(p is NotFoundProperty) && p.GetNestedType() == typeof(TParam))
            {
                var prop = p as Property<TParam>;
                if (prop != null)
                {
                    setter = val => prop.Set(val);
                    return true;
                }
            }
            setter = null;
            return false;
        }
    }
}
