/*
 * Polling binding that exchanges the transform's local Euler angles; Unity reports these in the 0
 * to 360 range, so a written -90 reads back as 270.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Bindings.Geometry {
[AddComponentMenu("NGUI/NData/Local Euler Angles Binding")]
public class LocalEulerAnglesBinding : PollingVector3Binding {
	protected override Vector3 GetValue() {
		return gameObject.transform.localEulerAngles;
	}

	protected override void SetValue(Vector3 value) {
		gameObject.transform.localEulerAngles = value;
	}
}
}
