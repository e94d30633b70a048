using Assets.Views.Base.Common.Bindings.UI;
using UnityEngine;

namespace Assets.Views.Nords.Controls.Bindings {
  public class MultiAngleBinding : MultiValueBinding<Vector3> {
    private Vector3? _startAngles;

    /// <summary>
    /// Each new value is added to the Euler angles the object had before the first value and passed
    /// to Quaternion.Euler as degrees.
    /// </summary>
    protected override void SetNewValue(Vector3 value) {
      if (Values.Count == 0) {
        return;
      }

      if (_startAngles == null) {
        _startAngles = transform.eulerAngles;
      }

      transform.rotation = Quaternion.Euler(
        _startAngles.Value.x + value.x,
        _startAngles.Value.y + value.y,
        _startAngles.Value.z + value.z);
    }
  }
}
