using Assets.Views.Base.Common.Bindings.UI;
using UnityEngine;

namespace Assets.Views.Nords.Controls.Bindings {
  public class MultiAngleBinding : MultiValueBinding<Vector3> {
    /// <summary>
    /// Each new value is added to the current rotation components and passed to Quaternion.Euler as
    /// degrees.
    /// </summary>
    protected override void SetNewValue(Vector3 value) {
      if (Values.Count == 0) {
        return;
      }

      transform.rotation = Quaternion.Euler(
        transform.rotation.x + value.x,
        transform.rotation.y + value.y,
        transform.rotation.z + value.z);
    }
  }
}
