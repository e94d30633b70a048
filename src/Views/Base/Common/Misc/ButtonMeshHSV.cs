/*
 * Fades a renderer's material colour on press. Pressing shows TweenTarget and plays a colour tween
 * toward ToColor; releasing plays it back and hides the target after Duration. TweenTarget needs a
 * Renderer when Awake runs.
 */
using JetBrains.Annotations;

using System.Collections;
using UnityEngine;

namespace Assets.Views.Base.Common.Misc
{
    public class ButtonMeshHSV : MonoBehaviour
    {
        [UsedImplicitly]
        public GameObject TweenTarget;

        [UsedImplicitly]
        public Color ToColor = new Color(1f, 1f, 1f, 0.07f);

        [UsedImplicitly]
        public Color FromColor = new Color(1, 1, 1, 0);

        [UsedImplicitly]
        public float Duration = 0.1f;

        private TweenColor _tween;

        public void Awake()
        {
            // Sets the starting colour that the first tween begins from.
            TweenTarget.GetComponent<Renderer>().material.color = FromColor;
        }

        public void OnPress(bool isDown)
        {
            if (isDown)
            {
                // Cancels a hide still pending from the last release so that the target stays
                // visible.
                StopAllCoroutines();
                TweenTarget.SetActive(true);

                // The first press creates the tween toward ToColor, since isDown is true here.
                // Later presses rewind the existing tween.
                if (!_tween)
                    _tween = TweenColor.Begin(TweenTarget, Duration, isDown ? ToColor : FromColor);
                else
                {
                    _tween.ResetToBeginning();
                }

                _tween.PlayForward();
            }
            else
            {
                if (_tween)
                {
                    _tween.PlayReverse();
                    StartCoroutine(DisableTargetAfter(Duration));
                }
                else
                {
                    // With no tween yet created there is nothing to reverse, so the target is
                    // hidden at once.
                    TweenTarget.SetActive(false);
                }
            }
        }

        private IEnumerator DisableTargetAfter(float secs)
        {
            yield return new WaitForSeconds(secs);
            TweenTarget.SetActive(false);
        }
    }
}
