/*
 * Exposes this object's local Euler angles as the Vector3 that the polling base binding reads and
 * writes.
 */
using System;
using Assets.Views.Base.Common.Binding.Core;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.Geometry
{
    [Serializable]
    [AddComponentMenu("NGUI/NData/Local Euler Angles Binding")]
    public class NguiLocalEulerAnglesBinding : NguiPollingVector3Binding
    {
        /// <summary>
        /// Unity derives these angles from the stored rotation, so a written -90 may read back as
        /// 270.
        /// </summary>
        protected override Vector3 GetValue()
        {
            return gameObject.transform.localEulerAngles;
        }

        protected override void SetValue(Vector3 value)
        {
            gameObject.transform.localEulerAngles = value;
        }
    }
}
