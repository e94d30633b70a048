/*
 * Reads and writes a Vector3 from properties of several Unity types, trying each in order and
 * keeping the first exact type match. Vector2 widens with z set to 0, and Transform, Component and
 * GameObject expose a world position. A Texture2D yields its pixel size and can only be read.
 * Writes go to Vector3 or Vector2 properties directly or move the referenced object; a null
 * reference reads as Vector3.zero and ignores writes. Because matching is by exact type, a
 * property typed as a Component subclass matches none of these cases.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Views.Base.Common.Bindings.Core.Helpers {
public class Vector3PropertyHelper : PropertiesHelper<Vector3> {
	private Action<Vector3> _setter;
	private Func<Vector3> _getter;

	public override Vector3 GetValue() {
		if (_getter != null)
			return _getter();
		return Vector3.zero;
	}

	public override void SetValue(Vector3 val) {
		if (_setter != null)
			_setter(val);
	}

	public override bool UpdateGetter(Property p) {
		if (TryCreateGetter(p, out _getter))
			return true;
		{
			Func<Vector2> vector2Getter;
			if(TryCreateGetter(p, out vector2Getter)) {
				// Unity's implicit Vector2-to-Vector3 conversion sets z to 0, so (2, 3) reads as
				// (2, 3, 0).
				_getter = () => vector2Getter();
				return true;
			}
		}
		{
			Func<Transform> transformGetter;
			if(TryCreateGetter(p, out transformGetter)) {
				_getter = () => {
					var target = transformGetter();
					return target == null ? Vector3.zero : target.position;
				};
				return true;
			}
		}
		{
			Func<Texture2D> textureGetter;
			if(TryCreateGetter(p, out textureGetter)) {
				_getter = () => {
					var texture = textureGetter();
					// A 256 by 128 texture reads as (256, 128, 0).
					return texture == null ? Vector3.zero : new Vector3(texture.width, texture.height, 0);
				};
				return true;
			}
		}
		{
			Func<Component> componentGetter;
			if(TryCreateGetter(p, out componentGetter)) {
				_getter = () => {
					var component = componentGetter();
					return component == null ? Vector3.zero : component.transform.position;
				};
				return true;
			}
		}
		{
			Func<GameObject> gameObjectGetter;
			if(TryCreateGetter(p, out gameObjectGetter)) {
				_getter = () => {
					var go = gameObjectGetter();
					return go == null ? Vector3.zero : go.transform.position;
				};
				return true;
			}
		}
		return false;
	}

	public override bool UpdateSetter(Property p) {
		if(TryCreateSetter(p, out _setter)) {
			return true;
		}
		{
			Action<Vector2> vector2Setter;
			if(TryCreateSetter(p, out vector2Setter)) {
				// The implicit Vector3-to-Vector2 conversion drops z, so writing (2, 3, 5) stores
				// (2, 3).
				_setter = v => vector2Setter(v);
				return true;
			}
		}
		{
			// The property itself is never assigned here; the setter fetches the current Transform
			// and moves it in world space.
			Func<Transform> transformGetter;
			if(TryCreateGetter(p, out transformGetter)) {
				_setter = v => {
					var target = transformGetter();
					if(target != null) {
						target.position = v;
					}
				};
				return true;
			}
		}
		{
			Func<Component> componentGetter;
			if(TryCreateGetter(p, out componentGetter)) {
				_setter = v => {
					var component = componentGetter();
					if(component != null) {
						component.transform.position = v;
					}
				};
				return true;
			}
		}
		{
			Func<GameObject> gameObjectGetter;
			if(TryCreateGetter(p, out gameObjectGetter)) {
				_setter = v => {
					var go = gameObjectGetter();
					if(go != null) {
						go.transform.position = v;
					}
				};
				return true;
			}
		}
		return false;
	}
}
}
