/*
 * Flashes a mesh overlay while pressed. Pressing activates the target and tweens its colour from
 * FromColor to ToColor. Releasing plays the tween in reverse and deactivates the target after
 * Duration seconds.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Buttons
{
	public class ButtonMeshHSV : MonoBehaviour
	{
		public GameObject TweenTarget;
		private TweenColor _tween;
		public Color ToColor = new Color(1, 1, 1, 0.07f);
		public Color FromColor = new Color(1, 1, 1, 0);
		public float Duration = 0.1f;
		public void Awake()
		{
			TweenTarget.GetComponent<Renderer>().material.color = FromColor;
		}
		public void OnPress(bool isDown)
		{
			if (isDown)
			{
				// Cancels a pending deactivation from an earlier release, so the overlay is not
				// hidden mid-press.
				StopAllCoroutines();
				TweenTarget.SetActive(true);
				if (!_tween)
				{
					_tween = TweenColor.Begin(TweenTarget, Duration, isDown ? ToColor: FromColor);
				}
				else
				{
					_tween.ResetToBeginning();
				}
				_tween.PlayForward();
			}
			else if (_tween)
			{
				_tween.PlayReverse();
				StartCoroutine(DisableTargetAfter(Duration));
			}
			else
			{
				TweenTarget.SetActive(false);
			}

		}
		private IEnumerator DisableTargetAfter(float secs)
		{
			yield return new WaitForSeconds(secs);
			TweenTarget.SetActive(false);
		}
	}
}
