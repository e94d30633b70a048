/*
 * Drives the alpha of the target from a boolean: true aims at To, false at From. SetAlpha chooses
 * by Mode between animating with TweenAlpha and jumping straight to the value.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Common.Binding.UI.Activity;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.UI
{
	public class TweenAlphaExternalBinding : ActivityExternalBinding
	{
		public enum TweenMode
		{
			ForwardOnly,
			BackwordOnly,
			Both
		}
		
		public TweenMode Mode;
		public float From;
		public float To;
		public float Duration;
		
		protected override void ApplyNewValue(bool newValue) 
		{
			if (ActivityTarget != null) 
			{
				SetAlpha(newValue);
				return;
			}
			Debug.LogWarning("ActivityTarget not found", gameObject);
		}

		[ContextMenu("Test")]
		protected void SetAlpha(bool newValue)
		{
			// A jump happens for true in BackwordOnly and for false in ForwardOnly. Any running
			// tweener is stopped first so it cannot overwrite the alpha just set. Both mode always
			// animates.
			if (newValue && Mode == TweenMode.BackwordOnly || !newValue && Mode == TweenMode.ForwardOnly)
			{
				var tween = Target.GetComponent<UITweener>();
				if(tween)
				{
					tween.Stop();
				}
				
				var widget = Target.GetComponent<UIWidget>();		
				if (widget) 
				{			
					widget.alpha = newValue ? To : From;
				}
			}
			else
			{
				TweenAlpha.Begin(Target, Duration, newValue ? To : From);
			}
		}
	}
}
