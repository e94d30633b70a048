/*
 * A button's display state: Regular (0), Recommended or Disabled.
 */
using UnityEngine;


namespace Assets.ViewModel.Base.Controls {
    public enum ButtonState {
        Regular = 0,
        Recommended,
        Disabled
    }
}
