/*
 * Tween component that drives a ViewportBalancer by mapping the tween factor to Balance, so 0
 * gives -1, 0.5 gives 0 and 1 gives 1.
 */
using Assets.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.Base.Controls
{
	[AddComponentMenu("Tween Viewport")]
	public class TweenViewport : UITweener
	{
		public ViewportBalancer Balancer;

		protected override void OnUpdate(float factor, bool isFinished)
		{
			Balancer.Balance = factor * 2 - 1;
		}
	}
}
