/*
 * Maps a bound Vector3 to this object's local scale per axis: writing stores value * mul + add,
 * and reading inverts that as (scale - add) / mul.
 */
using System;
using Assets.Views.Base.Common.Binding.Core;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.Geometry
{
    [Serializable]
    [AddComponentMenu("NGUI/NData/Local Scale Binding")]
    public class NguiLocalScaleBinding : NguiPollingVector3Binding
    {
        public Vector3 mul = Vector3.one;
        public Vector3 add = Vector3.zero;

        protected override Vector3 GetValue()
        {
            var val = gameObject.transform.localScale;
            val.x -= add.x;
            val.y -= add.y;
            val.z -= add.z;

            // A mul component at or near zero skips its division, so that axis reads back scale -
            // add. Example: mul.y 0.5, add.y 1, scale.y 2 reads back 2, and writing 2 gives 0.5 *
            // 2 + 1 = 2.
            if (Mathf.Abs(mul.x) > float.Epsilon) val.x /= mul.x;

            if (Mathf.Abs(mul.y) > float.Epsilon) val.y /= mul.y;

            if (Mathf.Abs(mul.z) > float.Epsilon) val.z /= mul.z;

            return val;
        }

        protected override void SetValue(Vector3 value)
        {
            gameObject.transform.localScale = new Vector3(value.x * mul.x + add.x, value.y * mul.y + add.y,
                value.z * mul.z + add.z);
        }
    }
}
