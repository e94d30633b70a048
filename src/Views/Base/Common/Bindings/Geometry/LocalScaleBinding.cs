/*
 * Maps a bound vector v to localScale as v times mul plus add on each axis, and GetValue inverts
 * it; with mul.y 0.5 and add.y 1, writing 4 sets scale y to 3.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Bindings.Geometry {
[AddComponentMenu("NGUI/NData/Local Scale Binding")]
public class LocalScaleBinding : PollingVector3Binding {
	public Vector3 mul = Vector3.one;
	public Vector3 add = Vector3.zero;

	protected override Vector3 GetValue() {
		Vector3 val = gameObject.transform.localScale;
		val.x -= add.x;
		val.y -= add.y;
		val.z -= add.z;
		// A near-zero mul skips division, so that axis reads back as scale minus add.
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
		gameObject.transform.localScale = new Vector3(value.x*mul.x+add.x, value.y*mul.y+add.y, value.z*mul.z+add.z);
	}
}
}
