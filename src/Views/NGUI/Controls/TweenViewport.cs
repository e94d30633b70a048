/*
 * Tween that drives a ViewportBalancer, mapping the tween factor range 0 to 1 onto a balance of -1
 * to 1.
 */
using Assets.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.NGUI.Controls
{
    //moves viewport slider
    [AddComponentMenu("Tween Viewport")]
    public class TweenViewport: UITweener
    {
        public ViewportBalancer Balancer;

        protected override void OnUpdate(float factor, bool isFinished)
        {
            // A factor of 0.25 gives -0.5, and 0.5 gives the centre, 0.
            Balancer.Balance = factor*2 - 1;
        }


    }
}
