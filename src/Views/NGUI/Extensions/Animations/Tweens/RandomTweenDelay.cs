/*
 * Gives every UITweener on this GameObject a random start delay between 0 and MaxDelay each time
 * this component is enabled.
 */
using System;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Animations.Tweens
{
    /// <summary>
    /// Random delay for the UITweeners on this GameObject.
    /// </summary>
    [Serializable]
    [AddComponentMenu("Braredex/Binding/Random Tween Delay")]
    public class RandomTweenDelay : MonoBehaviour
    {
        public float MaxDelay = 1f;

        protected void OnEnable()
        {
            // Only components on this GameObject are affected; a MaxDelay of 0 sets every delay to
            // 0.
            var uiTweenersOnMyGo = GetComponents<UITweener>();
            if (uiTweenersOnMyGo != null)
                foreach (var tweener in uiTweenersOnMyGo)
                    tweener.delay = UnityEngine.Random.Range(0, MaxDelay);
        }
    }
}
