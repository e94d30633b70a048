/*
 * Static parallax helpers that keep no state of their own. Tilt moves a position by the change in
 * screenScale/coefficient since its last call and stores the new value in the caller's
 * previousTiltOffset. CalculateRange reduces a maximum view size by a third of the scaled screen.
 * MoveObject turns a position's share of that range into a pixel offset.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Animations
{
	public class ParallaxHelper
	{
		public static Vector3 Tilt(ref Vector3 tiltOffset, ref Vector2 previousTiltOffset, Vector2 tiltOffsetCoeficient, float screenScaleCoeficient, Vector3 targetPosition)
		{

			tiltOffset.z = targetPosition.z;

			var xCurrent = screenScaleCoeficient / tiltOffsetCoeficient.x;
			var yCurrent = screenScaleCoeficient / tiltOffsetCoeficient.y;

			// Example: scale 2 and coefficient (4,8) give (0.5,0.25); with previous (0.5,0) the
			// shift is (0,0.25).
			tiltOffset.x = targetPosition.x + xCurrent - previousTiltOffset.x;
			tiltOffset.y = targetPosition.y + yCurrent - previousTiltOffset.y;

			targetPosition.x = targetPosition.x + xCurrent - previousTiltOffset.x;
			targetPosition.y = targetPosition.y + yCurrent - previousTiltOffset.y;

			previousTiltOffset.x = xCurrent;
			previousTiltOffset.y = yCurrent;

			return targetPosition;
		}

		public static Vector2 CalculateRange(Vector2 maxViewSize, float viewScale)
		{
			var rangeX = maxViewSize.x - viewScale * Screen.width/3f;
			var rangeY = maxViewSize.y - viewScale * Screen.height/3f;

			return new Vector2(rangeX, rangeY);
		}

		public static Vector3 MoveObject
			(
				ref Vector3 previousTargetPosition,
				Vector2 positionRange,
				float maxScaleCoeficient,
				float currentScale,
				float localScale,
				Vector2 sideOffset,
				Vector3 originalOffset,
				Vector2 minMargins,
				Vector2 maxMargins
			)
		{
			var xRatio = previousTargetPosition.x / positionRange.x;
			var yRatio = -previousTargetPosition.y / positionRange.y;

			// Example: x 50, range 100 gives ratio 0.5; sideOffset.x 30 and maxScale 2 give
			// (int)7.5 = 7. Y is negated and not divided by maxScale.
			var newOffset = new Vector3((int) (xRatio*sideOffset.x / maxScaleCoeficient), (int) (yRatio*sideOffset.y), 0);
			var x         = (originalOffset + newOffset).x;
			var coeff     = currentScale/localScale;

			// Only x is clamped, to margins scaled by currentScale/localScale.
			x = Mathf.Clamp (x, minMargins.x * coeff, maxMargins.x * coeff);

			newOffset.x = x;
			return originalOffset + newOffset;
		}
	}
}
