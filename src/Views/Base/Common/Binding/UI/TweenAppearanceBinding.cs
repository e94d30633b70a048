/*
 * On a true value, tweens Widget's height to TargetHeight, then after DisplayDuration seconds
 * tweens it back to StartHeight; false values do nothing. Widget must be assigned before wake-up,
 * which throws otherwise.
 */
using Assets.Views.Base.Common.Binding.Core;
using System.Collections;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.UI
{
	[System.Serializable]
	[AddComponentMenu("Braredex/Binding/Tween Appearance Binding")]
	public class TweenAppearanceBinding : NguiBooleanBinding
	{	
		public float AnimationDuration;
		public int TargetHeight;
		public int StartHeight;
		public UIWidget Widget;
		public int DisplayDuration;

		protected override void OnAwake ()
		{
			base.OnAwake ();

			if(Widget == null)
			{
				throw new System.Exception("UIWidget wasn't found (TweenAppearanceBinding)");
			}
		}

		protected override void ApplyNewValue (bool newValue)
		{
			if(!newValue)
			{
				return ;
			}
			SetStartValues();
		}

		private void SetStartValues()
		{
			if(Widget == null)
			{
				return ;
			}
			StartAppearAnimation();
		}
		private void StartAppearAnimation()
		{
			TweenHeight.Begin(Widget, AnimationDuration, TargetHeight);
			// Each true value starts its own coroutine, so true values arriving close together
			// each schedule their own shrink.
			StartCoroutine(StartDiappearAnimation(DisplayDuration));
		}
		private IEnumerator StartDiappearAnimation(float waitTime)
		{
			yield return new WaitForSeconds(waitTime);
			TweenHeight.Begin(Widget, AnimationDuration, StartHeight);
		}
	}
}
