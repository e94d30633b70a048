/*
 * Forces the assigned UIProgressBar to update on each source change.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.BindingListeners
{
	class ProgressResetListener : BaseBindingListener<UIProgressBar>
	{
		protected override void OnChange()
		{
			if (TargetObject)
				TargetObject.ForceUpdate();
		}
	}
}
