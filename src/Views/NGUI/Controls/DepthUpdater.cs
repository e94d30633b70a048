/*
 * Copies Target's depth onto this object's UIWidget once in Awake and again on each Target change,
 * keeping the two depths equal.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Controls
{
	[RequireComponent(typeof(UIWidget))]
	public class DepthUpdater : MonoBehaviour
	{
		public UIWidget Target;

		private UIWidget _current;

		private void Awake()
		{
			_current = GetComponent<UIWidget>();
			// The handler is subscribed only if Target is set in Awake, so a Target assigned later
			// is never followed.
			if (Target != null)
				Target.onChange += UpdateDepth;
			UpdateDepth();
		}

		private void UpdateDepth()
		{
			if (_current != null && Target != null)
				_current.depth = Target.depth;
		}
	}
}
