/*
 * Re-anchors one UIRect whenever a watched source reports a change; if none is assigned, OnStart
 * takes the UIRect on the same object.
 */
namespace Assets.Views.Base.Common.BindingListeners
{
	public class WidgetResetListener : BaseBindingListener
	{
		public UIRect TargetRect;

		protected override void OnStart()
		{
			if (!this.TargetRect)
			{
				this.TargetRect = GetComponent<UIRect>();
			}
		}

		protected override void OnChange()
		{
			if (this.TargetRect)
			{
				this.TargetRect.ResetAndUpdateAnchors();
			}
		}
	}
}
