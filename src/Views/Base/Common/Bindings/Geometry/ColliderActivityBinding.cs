/*
 * Enables or disables the Collider on this GameObject to match the bound boolean, looked up on
 * every change and skipped when none is attached.
 */
using Assets.Views.Base.Common.Bindings.Core;
using UnityEngine;

namespace Assets.Views.Base.Common.Bindings.Geometry {
[AddComponentMenu("Braredex/Binding/Collider Activity Binding")]
public class ColliderActivityBinding : BooleanBinding {
	protected override void ApplyNewValue(bool newValue) {
		var c = GetComponent<Collider>();
		if (c != null)
			c.enabled = newValue;
	}
}
}
