/*
 * Enables or disables the Collider on this object to follow a bound boolean, and does nothing when
 * the object has no collider.
 */
using System;
using Assets.Views.Base.Common.Binding.UI;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.Geometry
{
    [Serializable]
    [AddComponentMenu("Braredex/Binding/Collider Activity Binding")]
    public class ColliderActivityBinding : NguiBooleanBinding
    {
        protected override void ApplyNewValue(bool newValue)
        {
            if (GetComponent<Collider>() != null)
            {
                GetComponent<Collider>().enabled = newValue;
            }
        }
    }
}
