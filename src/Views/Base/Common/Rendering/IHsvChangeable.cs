/*
 * Changes an object's HSV color either at once or from one value to another over a duration along
 * a curve, and can reset it.
 */
using UnityEngine;


namespace Assets.Views.Base.Common.Rendering
{
    public interface IHsvChangeable
    {
        Vector3 CurrentHsv { get; }

        void SetHsv(Vector3 from, Vector3 to, float duration, AnimationCurve curve);
        void SetHsv(Vector3 value);
        void ResetHsv();
    }
}
