/*
 * Tilts the object from the device accelerometer. Sideways acceleration, negated, drives Y
 * rotation, and forward acceleration drives X rotation. Each is turned into a target angle of at
 * most the max setting. The current angle then moves 1/_smooth of the remaining gap toward that
 * target each frame, and Z is left unchanged.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Animations
{
	public class ParalaxRotation : MonoBehaviour
	{
		private Transform _gameObjectTransform;

		// smooth value
		[Range(0.1f,100)]
		public float _smooth = 5f;
		// Angle offshot by percent
		[Range(1,100)]
		public float _acc_max_percent_x = 45f;
		[Range(1,100)]
		public float _acc_max_percent_y = 45f;
		// Max Angle Rotation 
		[Range(0.11f,180)]
		public float _max_y = 10f; // Max Angle for Y;
		[Range(0.11f,180)]
		public float _max_x = 10f; // Max Angle for X;

		private void Start()
		{
			_gameObjectTransform = gameObject.transform;
		}

		// Update is called once per frame
		private void Update()
		{
			// set y rotation
			float calcY = coordinateUpdate(-1f*Input.acceleration.x, _max_y/100, _gameObjectTransform.rotation.eulerAngles.y);
			// set x rotation 
			float calcX = coordinateUpdate(Input.acceleration.y, _max_x/100, _gameObjectTransform.rotation.eulerAngles.x,true);
			// Z rotation is kept as it is.
			_gameObjectTransform.eulerAngles = new Vector3(calcX, calcY, _gameObjectTransform.eulerAngles.z);
		}

		/// <summary>
		/// Example: ac = -0.2 and max percent 45 gives 20 &lt; 45, so percent = 20/45*100 ≈ 44.4;
		/// with one_per 0.1 that is 4.44°, negated to -4.44°. Readings at or past the threshold use
		/// 100%, the full max angle.
		/// </summary>
		private float coordinateUpdate(float ac, float one_per, float coordinate, bool isX = false)
		{
			bool isMinus = false;
			if (ac < 0) {
				ac *= -1;
				isMinus = true;
			}

			float max_percent = 0;
			if (isX) {
				max_percent = _acc_max_percent_x;
			} else {
				max_percent = _acc_max_percent_y;
			}

			if (ac * 100f < max_percent ) {
				coordinate = angleUpdate (ac * 100f / max_percent*100, one_per, coordinate, isMinus);
			} else {
				coordinate = angleUpdate (100f, one_per, coordinate, isMinus);
			}
			return coordinate;
		}

		private float angleUpdate(float current_percent_angle, float one_per, float cur_angle, bool isMinus) {
			float current_angle = current_percent_angle * one_per;
			if (isMinus) {
				current_angle *= -1;
			}

			float coordinate = outDegrees (cur_angle);

			// Example: current 0, target -4.44, _smooth 5 gives -0.889, which toDegrees maps to
			// 359.11.
			coordinate = toDegrees (coordinate + (current_angle - coordinate) / _smooth);

			return coordinate;
		}

		private float outDegrees( float d ) {
			// Angles above 180 become negative, for example 350 becomes -10, so easing works on
			// signed values near zero.
			float ret = d > 180 ? d - 360 : d;
			d = ret;
			return ret;
		}   

		private float toDegrees( float d ) {
			// Maps the result back into 0..360, for example -0.889 becomes 359.11.
			return d < 0 ? 360 + d % 360 : d % 360;
		}
	}
}
