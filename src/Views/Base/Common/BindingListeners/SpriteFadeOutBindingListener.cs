/*
 * On each binding update, sets the target sprite's alpha to 0 and plays the assigned TweenAlpha
 * forward, so both must be assigned. Layout, localizer and widget sources are switched off.
 */
namespace Assets.Views.Base.Common.BindingListeners
{
	public class SpriteFadeOutBindingListener : BaseBindingListener<UISprite>
	{
		public TweenAlpha Tween;

        protected override bool EnableLayoutProcessing
        {
            get { return false; }
        }

	    protected override bool EnableLocalizerProcessing
	    {
            get { return false; }
	    }

	    protected override bool EnableWidgetProcessing
	    {
            get { return false; }
	    }

	    protected override void OnChange()
	    {
			TargetObject.alpha = 0.0f;
			Tween.PlayForward();
	    }
	}
}
