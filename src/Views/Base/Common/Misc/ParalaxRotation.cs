/*
 * Each frame tilts the object from the accelerometer: negated x acceleration drives yaw and y
 * drives pitch, while roll is kept. coordinateUpdate turns acceleration into a percentage of its
 * full-scale setting. angleUpdate scales that to degrees and moves the current angle 1/_smooth of
 * the way toward it.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Misc
{
public class ParalaxRotation : MonoBehaviour {

	private Transform _gameObjectTransform;

		[Range(0.1f,100f)]
		public float _smooth = 5f;

		[Range(1f,100f)]
		public float _acc_max_percent_x = 45f;

		[Range(1f,100f)]
		public float _acc_max_percent_y = 45f;

		[Range(0.11f,180f)]
		public float _max_y = 10f;

		[Range(0.11f,180f)]
		public float _max_x = 10f;

		// Use this for initialization
		void Start () {
			_gameObjectTransform = gameObject.transform;

		}
		
		// Update is called once per frame
		void Update () {
		
			// _max_y/100 is degrees per percent, so full tilt (100%) targets _max_y degrees.
			float angle_y = coordinateUpdate(-1*Input.acceleration.x, _max_y/100f, _gameObjectTransform.rotation.eulerAngles.y);

			float angle_x = coordinateUpdate(Input.acceleration.y, _max_x/100f, _gameObjectTransform.rotation.eulerAngles.x, true);

			_gameObjectTransform.eulerAngles = new Vector3(angle_x, angle_y, _gameObjectTransform.eulerAngles.z);
		}

		private float coordinateUpdate(float ac, float one_per, float coordinate, bool isX = false){
			
			bool isMinus = false;
			if (ac < 0) {
				ac *= -1f; 
				isMinus = true;
			}

			float acc_max_percent = 0f;
			if (isX) {
				acc_max_percent = _acc_max_percent_x;
			} 
			else {
				acc_max_percent = _acc_max_percent_y;
			}

			// Example: with a full scale of 45 and ac 0.225, 22.5 < 45 gives 22.5/45*100 = 50%.
			// From 0.45 upward it is capped at 100%.
			if (ac * 100f < acc_max_percent) {
				
				coordinate = angleUpdate(ac * 100f / acc_max_percent * 100f, one_per, coordinate, isMinus);
				
			} else {
				coordinate = angleUpdate(100f, one_per, coordinate, isMinus);
			}
			
			return coordinate;
		}

		private float angleUpdate(float current_percent_angle, float one_per, float cur_angle, bool isMinus){
			
			float cur_angle_ = current_percent_angle * one_per;
			if (isMinus) {
				cur_angle_ *= -1;
			}
			
			float outedAngle = outDegrees(cur_angle);
			// Example: current 350 becomes -10, and target 10 with _smooth 5 gives -10 + 20/5 =
			// -6, wrapped to 354.
			outedAngle = toDegrees(outedAngle + (cur_angle_ - outedAngle) / _smooth);
			
			return outedAngle;
		}

		private float outDegrees(float d){
			// Maps 0–360 Euler angles to -180..180 so easing works across the 0/360 seam.
			float temp = (d>180)?d-360:d;
			d = temp;
			return temp ;
		}
		
		private float toDegrees(float d){
			// C# % keeps the dividend's sign, so negative results get 360 added.
			return d<0?360 + d%360:d%360;
		}

}
}
