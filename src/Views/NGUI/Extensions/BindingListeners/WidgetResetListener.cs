/*
 * Resets the anchors of TargetRect, defaulting to this GameObject's UIRect, on each source change.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.BindingListeners
{
	public class WidgetResetListener : BaseBindingListener
	{
		[SerializeField] public UIRect TargetRect;

		protected override void OnStart()
		{
			if (!TargetRect)
				TargetRect = GetComponent<UIRect>();
		}

		protected override void OnChange()
		{
			if (TargetRect)
				TargetRect.ResetAndUpdateAnchors();
		}
	}
}
