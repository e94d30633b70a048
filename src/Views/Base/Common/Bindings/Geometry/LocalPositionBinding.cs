/*
 * Maps a bound vector v to localPosition as v times mul plus add on each axis, and GetValue
 * inverts that mapping. With mul.x 2 and add.x 1, writing 3 puts x at 7, and reading 7 gives (7 -
 * 1) / 2 = 3.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Bindings.Geometry {
[AddComponentMenu("NGUI/NData/Local Position Binding")]
public class LocalPositionBinding : PollingVector3Binding {
	public Vector3 mul = Vector3.one;
	public Vector3 add = Vector3.zero;

	protected override Vector3 GetValue() {
		Vector3 val = gameObject.transform.localPosition;
		val.x -= add.x;
		val.y -= add.y;
		val.z -= add.z;
		// An axis whose mul is effectively zero is not divided, so it reads as the position minus
		// add.
		if (Mathf.Abs(mul.x) > float.Epsilon) {
			val.x /= mul.x;
		}
		if (Mathf.Abs(mul.y) > float.Epsilon) {
			val.y /= mul.y;
		}
		if (Mathf.Abs(mul.z) > float.Epsilon) {
			val.z /= mul.z;
		}
		return val;
	}

	protected override void SetValue(Vector3 value) {
		gameObject.transform.localPosition = new Vector3(value.x*mul.x+add.x, value.y*mul.y+add.y, value.z*mul.z+add.z);
	}
}
}
