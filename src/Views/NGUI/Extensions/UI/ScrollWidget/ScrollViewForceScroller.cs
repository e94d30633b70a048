/*
 * On enable, and when UseThresholdScreenHeight is set only on screens shorter than
 * ThresholdScreenHeight, waits half a second and then scrolls ScrollView by HeightProvider's
 * height in small steps, one per frame. With CheckHeightProviderActivity set, the scroll is
 * skipped if the provider object is inactive after the wait.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.UI.ScrollWidget
{
	public class ScrollViewForceScroller : MonoBehaviour
	{
		public UIScrollView ScrollView;

		public UIWidget HeightProvider;

		public int ThresholdScreenHeight;

		public bool UseThresholdScreenHeight;

		public bool CheckHeightProviderActivity;

		public int StepsQuantity = 100;

		protected void OnEnable()
		{
			bool isShortScreen = false;
			if (UseThresholdScreenHeight)
			{
				float y = NGUITools.screenSize.y;
				isShortScreen = (y < ThresholdScreenHeight);
			}
			if ((UseThresholdScreenHeight && isShortScreen) || !UseThresholdScreenHeight)
			{
				StartCoroutine(MoveScrollViewWithDelay());
			}
		}

		private IEnumerator MoveScrollViewWithDelay()
		{
			yield return new WaitForSeconds(0.5f);
			if ((CheckHeightProviderActivity && HeightProvider.gameObject.activeSelf) || !CheckHeightProviderActivity)
			{
				StartCoroutine(Scroll());
			}
		}

		private IEnumerator Scroll()
		{
			// Integer division, with at least 1 per step and zero steps taken as one: height 205
			// at 100 steps gives 2 per frame, so 103 frames reach 206 and overshoot by 1.
			int scrollDelta = Mathf.Max(1, HeightProvider.height / ((StepsQuantity != 0) ? StepsQuantity : 1));
			float totalDelta = 0f;
			// The height is read again each frame, so a change during the scroll moves the
			// stopping point.
			while (totalDelta < HeightProvider.height)
			{
				ScrollView.MoveRelative(new Vector3(0f, scrollDelta, 0f));
				totalDelta += scrollDelta;
				yield return null;
			}
		}
	}
}
