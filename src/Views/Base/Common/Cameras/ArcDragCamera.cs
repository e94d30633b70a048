/*
 * Moves a camera over an elliptical surface around Center by combining two ArcMover instances, one
 * fed by horizontal drag and one by vertical drag. OnDrag turns drag deltas into arc offsets and
 * seeds momentum. While not pressed, each Update lets momentum decay and springs pull the arcs
 * back inside their soft limits. After positioning, the camera is either tilted a few degrees near
 * the arc edges or, when RotatePart is zero, turned toward LookTarget near those edges.
 */
using Assets.Views.Base.Common.Misc.Attributes;
using UnityEngine;

namespace Assets.Views.Base.Common.Cameras
{
	[RequireComponent(typeof(Camera))]
	public class ArcDragCamera : MonoBehaviour
	{
		public GameObject LookTarget;

		[ObservableProperty(EditedCallbackName = "UpdateArcsProperties")]
		public Vector3 Size;

		[ObservableProperty(EditedCallbackName = "UpdateArcsProperties")]
		public Vector3 Center;

		private Transform _transform;

		public ArcMover ArcHorizontalMover = new ArcMover(true);
		public ArcMover ArcVerticalMover = new ArcMover(false);

		public float DragDivideCoff = 100f;
		public bool UseSmoothLookAt = true;
		public float Smooth = 1.5f;

		[Range(0.0f, 1.0f)]
		public float LookAtPart = 0.25f;

		[Range(0.0f, 1.0f)]
		public float RotatePart = 0.25f;

		private Quaternion _defRotation = Quaternion.identity;

		private void Awake()
		{
			// The movers' constructors computed their ranges from field defaults, but Unity
			// applies serialized inspector values only after construction, so sizes and ranges are
			// recomputed here before the first placement.
			UpdateArcsProperties();
			ArcHorizontalMover.UpdateProperties();
			ArcVerticalMover.UpdateProperties();

			_transform = transform;
			_transform.localPosition = GetCameraPosition();
			// The rotation after placement becomes the base that CalculateRotate offsets from.
			_defRotation = _transform.localRotation;
		}

		private void UpdateArcsProperties()
		{
			// Size.z feeds each mover's sine half-axis, which becomes world x; Size.x and Size.y
			// feed the cosine half-axis for the horizontal and vertical movers.
			ArcHorizontalMover.Size = new Vector2(Size.z, Size.x);
			ArcVerticalMover.Size = new Vector2(Size.z, Size.y);

			ArcHorizontalMover.Center = Center;
			ArcVerticalMover.Center = Center;
		}

		public void OnDrag(Vector2 delta)
		{
			// Dragging cancels any pending spring-back; CalculateMove arms it again if the drag
			// goes past the soft limits.
			ArcHorizontalMover.StopSpring();
			ArcVerticalMover.StopSpring();

			float xw = _transform.localPosition.x;

			// Horizontal mover sets x and z starting from zero, then the vertical one sets x and y
			// and keeps that z. Example: delta.x 50 with DragDivideCoff 100 gives an offset of
			// 0.5.
			Vector3 tempPosition = ArcHorizontalMover.CalculateMove(Vector3.zero, delta.x / DragDivideCoff);
			Vector3 pos = ArcVerticalMover.CalculateMove(tempPosition, delta.y / DragDivideCoff);

			// Each mover yields its own x; the one nearer the camera's current local x is kept, so
			// x moves by the smaller step.
			var x = Mathf.Abs(xw - tempPosition.x) < Mathf.Abs(xw - pos.x) ? tempPosition.x : pos.x;
			var normPos = new Vector3(x, pos.y, pos.z);

			_transform.localPosition = Center + normPos;

			// hack. calculate rotate after position changed
			ArcHorizontalMover.Momentum = delta.x / DragDivideCoff;
			ArcVerticalMover.Momentum = delta.y / DragDivideCoff;
		}

		private bool _isPressed;

		protected void OnPress(bool isPressed)
		{
			_isPressed = isPressed;
		}

		private void Update()
		{
			// Momentum is zeroed every frame while pressed, so coasting and springing run only
			// after release.
			if (!_isPressed)
				UpdateMomentumAndSpring();
			else
			{
				ArcHorizontalMover.Momentum = 0f;
				ArcVerticalMover.Momentum = 0f;
			}

			// Tilt and look-at exclude each other: any positive RotatePart tilts and returns
			// before the look-at code runs.
			if (RotatePart > 0f)
			{
				Vector3 horAngle = CalculateRotate(ArcHorizontalMover, RotatePart);
				Vector3 verAngle = CalculateRotate(ArcVerticalMover, RotatePart);
				// Each result already contains the base angles, so the subtraction cancels them,
				// giving the base plus the negated vertical tilt on x and the horizontal tilt on
				// y.
				transform.localRotation = Quaternion.Euler(_defRotation.eulerAngles + (horAngle - verAngle));
				return;
			}

			// Look-at runs only when CurAngle is in the outer LookAtPart/2 at either end of either
			// arc.
			if (!LookTarget || LookAtPart <= 0.001f || !IsOnPart(LookAtPart))
				return;

			if (UseSmoothLookAt)
				SmoothLookAt();
			else
				_transform.LookAt(LookTarget.transform);
		}

		private void UpdateMomentumAndSpring()
		{
			float xw = _transform.localPosition.x;

			Vector3 tempPosition = ArcHorizontalMover.UpdateMomentumAndSpring(Vector3.zero, Time.deltaTime);
			Vector3 pos = ArcVerticalMover.UpdateMomentumAndSpring(tempPosition, Time.deltaTime);

			var x = Mathf.Abs(xw - tempPosition.x) < Mathf.Abs(xw - pos.x) ? tempPosition.x : pos.x;
			var normPos = new Vector3(x, pos.y, pos.z);

			_transform.localPosition = Center + normPos;
		}

		private Vector3 CalculateRotate(ArcMover arc, float part)
		{
			// With default ranges (MinAngle ≈ 0.393, MaxAngle ≈ 2.749) and part 0.25: minRotate ≈
			// 0.687 and maxRotate ≈ 2.454. CurAngle 0.5 gives (0.687 − 0.5) / (0.393 − 0.687) ≈
			// −0.64. The factor runs from 0 at the threshold to ±1 at the hard limit.
			float minRotate = Mathf.Lerp(arc.MinAngle, arc.MaxAngle, part / 2f);
			float maxRotate = Mathf.Lerp(arc.MinAngle, arc.MaxAngle, 1f - part / 2f);

			float angle = 0f;
			if (arc.CurAngle < minRotate)
				angle = (minRotate - arc.CurAngle) / (arc.MinAngle - minRotate);
			else if (arc.CurAngle > maxRotate)
				angle = (arc.CurAngle - maxRotate) / (arc.MaxAngle - maxRotate);

			if (Mathf.Abs(angle) < 0.001f)
				return _defRotation.eulerAngles;

			// RotateAngle is in degrees, as Quaternion.Euler expects; vertical arcs tilt about x
			// and horizontal arcs about y.
			float ang = arc.RotateAngle,
				rotateAngle = ang * angle;
			var eulers = _defRotation.eulerAngles;

			return !arc.IsHorizontal ? new Vector3(eulers.x + rotateAngle, eulers.y, eulers.z) : new Vector3(eulers.x, eulers.y + rotateAngle, eulers.z);
		}

		private bool IsOnPart(float part)
		{
			return IsOnPart(ArcHorizontalMover, part) || IsOnPart(ArcVerticalMover, part);
		}

		/// <summary>
		/// True when CurAngle lies in the outer part/2 of the range at either end; with default
		/// numbers and part 0.25, that means below about 0.687 or above 2.454.
		/// </summary>
		private static bool IsOnPart(ArcMover arc, float part)
		{
			float minLook = Mathf.Lerp(arc.MinAngle, arc.MaxAngle, part / 2f);
			float maxLook = Mathf.Lerp(arc.MinAngle, arc.MaxAngle, 1f - part / 2f);

			return arc.CurAngle < minLook || arc.CurAngle > maxLook;
		}

		private void SmoothLookAt()
		{
			Vector3 relativePos = LookTarget.transform.position - transform.position;
			Quaternion rotation = Quaternion.LookRotation(relativePos, Vector3.up);
			// Moves a fraction Smooth × deltaTime toward the target each frame, e.g. 1.5 × 0.016 ≈
			// 2.4%.
			_transform.rotation = Quaternion.Lerp(transform.rotation, rotation, Smooth * Time.deltaTime);
		}

		private Vector3 GetCameraPosition()
		{
			float xw = transform.localPosition.x;
			Vector3 tempPosition = ArcHorizontalMover.GetPosition(Vector3.zero, ArcHorizontalMover.Size * 0.5f, ArcHorizontalMover.StartAngle);
			Vector3 pos = ArcVerticalMover.GetPosition(tempPosition, ArcVerticalMover.Size * 0.5f, ArcVerticalMover.StartAngle);
			// Unlike the drag and update paths, this keeps whichever x is farther from the current
			// local x.
			var x = Mathf.Abs(xw - tempPosition.x) > Mathf.Abs(xw - pos.x) ? tempPosition.x : pos.x;
			var normPos = new Vector3(x, pos.y, pos.z);
			return Center + normPos;
		}
	}
}
