/*
 * Copies Target's depth onto this object's UIWidget in Awake and on each Target.onChange, so the
 * widget keeps the same draw order as Target.
 */
using UnityEngine;

namespace Assets.Views.Base.Controls
{
    [RequireComponent(typeof(UIWidget))]
    public class DepthUpdater : MonoBehaviour {
        public UIWidget Target;
        private UIWidget _current;

        private void Awake () {
            _current = GetComponent<UIWidget>();
            if (Target != null) {
                Target.onChange += UpdateDepth;
            }
            UpdateDepth();
        }

        private void UpdateDepth () {
            if (_current != null && Target != null) {
                _current.depth = Target.depth;
            }
        }
    }
}
