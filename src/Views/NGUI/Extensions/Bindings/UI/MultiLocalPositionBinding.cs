/*
 * Places this transform at each Vector3 value scaled per axis by mul and shifted by add, e.g.
 * value (2, 3, 0), mul (10, 10, 1) and add (5, 0, 0) give (25, 30, 0).
 */
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    public class MultiLocalPositionBinding : MultiVector3Binding
    {
        public Vector3 mul = Vector3.one;
        public Vector3 add = Vector3.zero;

        protected override void SetNewValue(Vector3 value)
        {
            transform.localPosition = new Vector3(
                value.x * mul.x + add.x,
                value.y * mul.y + add.y,
                value.z * mul.z + add.z
            );
        }
    }
}
