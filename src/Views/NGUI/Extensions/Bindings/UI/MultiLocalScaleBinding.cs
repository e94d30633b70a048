/*
 * Sets this object's local scale to each Vector3 value multiplied per axis by mul and then offset
 * by add; the defaults one and zero pass the value through.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    public class MultiLocalScaleBinding : MultiVector3Binding
    {
        public Vector3 mul = Vector3.one;
        public Vector3 add = Vector3.zero;

        protected override void SetNewValue(Vector3 value)
        {
            transform.localScale = new Vector3(
                value.x * mul.x + add.x,
                value.y * mul.y + add.y,
                value.z * mul.z + add.z
                );
        }
    }
}
