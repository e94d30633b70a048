/*
 * Moves and tilts the object it is attached to according to how the device is held. Start records
 * the starting position and rotation and seeds the gravity estimate from the accelerometer. Each
 * FixedUpdate low-pass filters the reading and turns it into roll and pitch, clamped to maxRoll
 * and maxPitch. It then offsets position and rotation from the start values in proportion to those
 * angles.
 */
using UnityEngine;

public class Paralax2D : MonoBehaviour
{
	/// <summary>
	/// Weight kept from the previous estimate on each step: 0.9 keeps 90% old and takes 10% of the
	/// new reading, so higher values smooth more but react more slowly.
	/// </summary>
	public float gravityFilter = 0.9f;

	public float maxRoll    = 180;
	public float maxPitch   = 180;

	public float maxX       = 2.0f;
	public float maxY       = 2.0f;

	public float maxRotX    = 180;
	public float maxRotY    = 180;

	private Vector3 gravityVector;
	private Vector3 accelerationVector;

	private float roll;
	private float pitch;
	private float gX;
	private float gY;
	private float gZ;
	private float gSum;
	private float startRotX, startRotY;
	private float startX, startY;

	// Use this for initialization
	void Start()
	{
		startRotX = transform.eulerAngles.x;
		startRotY = transform.eulerAngles.y;
		startX    = transform.position.x;
		startY    = transform.position.y;

		// Lets initial vector be accordingly low pass filter
		gravityVector = new Vector3(Input.acceleration.x, Input.acceleration.y, Input.acceleration.z);

		updateMath();
	}

	// Update is called once per frame
	void Update()
	{
	}

	void FixedUpdate()
	{
		updateMath();
		transform.position = new Vector3(updateCoordinate(roll, startX, maxX), updateCoordinate(pitch, startY, maxY), transform.position.z);
		transform.eulerAngles = new Vector3(updateCoordinate(pitch, startRotX, maxRotY), updateCoordinate(roll, startRotY, maxRotX), transform.eulerAngles.z);
	}

	float updateCoordinate(float data, float startCoord, float maxCoord)
	{
		float result = 0;
		// Scales the angle by maxCoord per 100 degrees and subtracts it from the start value; with
		// maxX 2 and roll 50, x becomes startX - 1.
		result = (maxCoord / 100) * data;
		result = (startCoord) - result;
		return result;
	}

	void updateMath()
	{
		// An all-zero reading leaves the filter and the angles unchanged.
		if (Input.acceleration.x == 0 && Input.acceleration.y == 0 && Input.acceleration.z == 0)
			return;

		// Low-pass filter the gravity vector
		gravityVector.x = gravityVector.x * gravityFilter + (1.0f - gravityFilter) * Input.acceleration.x;
		gravityVector.y = gravityVector.y * gravityFilter + (1.0f - gravityFilter) * Input.acceleration.y;
		gravityVector.z = gravityVector.z * gravityFilter + (1.0f - gravityFilter) * Input.acceleration.z;

		// Calculate angles
		gX = gravityVector.x;
		gY = gravityVector.y;
		gZ = gravityVector.z;
		if (gZ > -0.2)
			gZ = -0.2f;

		gSum = Mathf.Sqrt(gX * gX + gY * gY + gZ * gZ);
		if (gSum != 0)
		{
			gX /= gSum;
			gY /= gSum;
			gZ /= gSum;
		}

		pitch = Mathf.Atan2(gY, gZ) * 180 / Mathf.PI;
		// With gZ held negative, Atan2 lands near ±180 when the device is flat; this re-centres it
		// on 0, so 170 becomes -10 and -170 becomes 10.
		if (pitch > 0)
			pitch = -(180 - pitch);
		else
			pitch = 180 + pitch;

		if (Mathf.Abs(pitch) > maxPitch)
		{
			if (pitch < 0)
				pitch = maxPitch * -1;
			else
				pitch = maxPitch;
		}

		if (gZ != 0)
			roll = Mathf.Atan2(gX, gZ) * 180 / Mathf.PI;

		if (roll > 0)
			roll = -(180 - roll);
		else
			roll = 180 + roll;

		if (Mathf.Abs(roll) > maxRoll)
		{
			if (roll < 0)
				roll = maxRoll * -1;
			else
				roll = maxRoll;
		}
	}
}
