/*
 * On each BaseBinding value change, hides the target sprite and plays the alpha tween forward;
 * layout, localizer and widget sources are switched off.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.BindingListeners
{
	public class SpriteFadeOutBindingListener : BaseBindingListener<UISprite>
	{
		[SerializeField] public TweenAlpha Tween;

		protected override bool EnableLayoutProcessing { get { return false; }}
		protected override bool EnableLocalizerProcessing { get { return false; }}
	    protected override bool EnableWidgetProcessing { get { return false; } }

	    protected override void OnChange()
		{
			TargetObject.alpha = 0;
			Tween.PlayForward();
		}
	}
}
