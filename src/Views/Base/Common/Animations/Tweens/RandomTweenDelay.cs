/*
 * Gives every UITweener on this object a new random start delay between 0 and MaxDelay each time
 * the object is enabled.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Animations.Tweens
{
    [System.Serializable]
    [AddComponentMenu("Braredex/Binding/Random Tween Delay")]
    public class RandomTweenDelay : MonoBehaviour
    {
        public float MaxDelay = 1;

        protected void OnEnable()
        {
            // Only tweeners on this same GameObject are affected, not those on its children.
            var components = GetComponents<UITweener>();
            if (components != null)
            {
                foreach (var uiTweener in components)
                {
                    uiTweener.delay = Random.Range(0, MaxDelay);
                }
            }
        }
    }
}
