/*
 * Base types for helpers that turn an untyped Property into typed read and write delegates. The
 * non-generic base fixes the update contract and offers TryGetProperty; the generic base adds
 * typed GetValue/SetValue and the shared factories that derived helpers chain through. Reads
 * accept a NotFoundProperty by converting it, while writes refuse it.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.Views.Base.Common.Bindings.Core.Helpers {
public abstract class PropertiesHelper {
	public abstract bool UpdateGetter(Property p);
	public abstract bool UpdateSetter(Property p);

  /// <summary>
  /// A NotFoundProperty is converted to T without any type check; any other property must report
  /// exactly T as its nested type and also be a Property&lt;T&gt;.
  /// </summary>
  public static bool TryGetProperty<T>(Property p, out Property<T> result) {
    if(p != null) {
      var property = p as NotFoundProperty;
      if(property != null) {
        result = property.Convert<T>();
        return result != null;
      }
      if(p.GetNestedType() == typeof(T)) {
        result = p as Property<T>;
        return result != null;
      }
    }
    result = null;
    return false;
  }
}

public abstract class PropertiesHelper<T> : PropertiesHelper {
	public abstract T GetValue();
	public abstract void SetValue(T val);

	/// <summary>
	/// Matching is by exact type equality, so no widening or subtype match happens here; the getter
	/// reads Value on each call, so it follows later changes.
	/// </summary>
	protected static bool TryCreateGetter<TParam>(Property p, out Func<TParam> getter) {
		if (p.GetNestedType() == typeof (TParam)) {
			var property = p as NotFoundProperty;
			var typedProperty = property != null ? property.Convert<TParam>() : p as Property<TParam>;
			if (typedProperty != null) {
				getter = () => typedProperty.Value;
				return true;
			}
		}
		getter = null;
		return false;
	}

	/// <summary>
	/// Only a resolved property whose nested type is exactly TParam gets a setter; null and
	/// NotFoundProperty are refused.
	/// </summary>
	protected static bool TryCreateSetter<TParam>(Property p, out Action<TParam> setter) {
		if (p != null && !(p is NotFoundProperty) && p.GetNestedType() == typeof (TParam)) {
			var property = p as Property<TParam>;
			if (property != null) {
				setter = val => property.Set(val);
				return true;
			}
		}
		setter = null;
		return false;
	}
}
}
