namespace Assets.Views.Base.Common.Binding.UI
{

    using UnityEngine;

    // Binding local scale by list count, modified with single multiplier and added value
    public class MultiLocalScaleBinding : MultiVector3Binding
    {
        public Vector3 mul = Vector3.one;

        public Vector3 add = Vector3.zero;

        protected override void SetNewValue(Vector3 value)
        {
            // Each axis is value * mul + add. For example, 1 * 0.5 + 0.5 gives 1.
            this.transform.localScale = new Vector3(value.x * mul.x + add.x,
                                                    value.y * mul.y + add.y,
                                                    value.z * mul.z + add.z);
        }
    }
}
