/*
 * Static math for parallax layers. Tilt shifts a position by a tilt amount minus the previous
 * call's amount. CalculateRange gives the span a position may vary over. MoveObject turns a
 * position within that span into an integer offset added to an original offset, with x clamped to
 * scaled margins. Callers hold the ref state between calls.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Misc 
{
	public class ParallaxHelper
	{
		public static Vector3 Tilt(
			ref Vector3 tiltOffset, 
			ref Vector2 previousTiltOffset, 
			Vector2 tiltOffsetCoeficient, 
			float screenScaleCoeficient,
			Vector3 targetPosition)
		{
			tiltOffset.z = targetPosition.z;

			// Example: coefficient 2 over (4, 8) gives (0.5, 0.25). With previous (0.3, 0.25), the
			// position moves by (0.2, 0), so only the change since the last call is applied.
			var normalizedTiltX = (screenScaleCoeficient/ tiltOffsetCoeficient.x);
			var normalizedTiltY = (screenScaleCoeficient/ tiltOffsetCoeficient.y);
			// tiltOffset ends equal to the returned position.
			tiltOffset.x = targetPosition.x + normalizedTiltX - previousTiltOffset.x;
			tiltOffset.y = targetPosition.y + normalizedTiltY - previousTiltOffset.y;

			targetPosition.x = targetPosition.x + normalizedTiltX - previousTiltOffset.x;
			targetPosition.y = targetPosition.y + normalizedTiltY - previousTiltOffset.y;

			previousTiltOffset.x = normalizedTiltX;
			previousTiltOffset.y = normalizedTiltY;

			return targetPosition;
		}

		public static Vector2 CalculateRange(Vector2 maxViewSize, float viewScale)
		{
			var currentViewSize  = new Vector2 (viewScale * Screen.width, viewScale * Screen.height);
	
			// Division binds first: maxViewSize minus a third of the scaled screen. Example: 1000
			// − (1 × 1200)/3 = 600.
			float positionRangeX = maxViewSize.x - currentViewSize.x / 3;
			float positionRangeY = maxViewSize.y - currentViewSize.y / 3;

			return new Vector2(positionRangeX, positionRangeY);
		}

		public static Vector3 MoveObject(
			ref Vector3 previousTargetPosition,
			Vector2 positionRange,
			float maxScaleCoeficient,
			float currentScale,
			float localScale,
			Vector2 sideOffset, 
			Vector3 originalOffset,
			Vector2 minMargins,
			Vector2 maxMargins)
		{
			float relativePositionX = previousTargetPosition.x / positionRange.x; //normalized relative offset (from -1 to 1)
			float relativePositionY = -previousTargetPosition.y / positionRange.y;

			var currentOffset =
				new Vector3((int)(relativePositionX * sideOffset.x / maxScaleCoeficient),
				            (int)(relativePositionY * sideOffset.y), 0);


			float proposedX = (originalOffset + currentOffset).x + 0;

			var scaleWithBackgroundScale = currentScale / localScale;
			// The margins scale by currentScale/localScale. Example: ratio 2 turns -50..50 into
			// -100..100. y is not clamped.
			proposedX = Mathf.Clamp(proposedX, minMargins.x * scaleWithBackgroundScale, maxMargins.x * scaleWithBackgroundScale);
			currentOffset.x = proposedX;

			return (originalOffset + currentOffset);
		
		}

	}
}
