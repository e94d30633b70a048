/*
 * Moves, scales and tilts a background object after a camera. Scale follows the camera's zoom,
 * position is recomputed by ParallaxHelper only on frames where the camera moved, and tilt is
 * applied every frame, with the helper keeping its running offsets in fields passed by reference.
 * Start reads the original offsets once and the position range from SectorSize and the camera's
 * orthographic size.
 */
using Assets.Views.Base.Common.Cameras;
using Assets.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Sector
{
	public class SectorBackgroundParallax : MonoBehaviour
	{
		public float MaxScale = 2.0f;
		public Vector2 SideOffset = new Vector2(3, 3);
		public Vector2 TiltOffsetCoeficient = new Vector2(3, 3);

		public Vector2 maxXAndY;
		public Vector2 minXAndY;

		public Camera Target;
		public Vector2 SectorSize;

		CameraZoom _targetZoom;

		private Transform _targetTransform;

		private Transform _gameObjectTransform;

		private float _currentScale;
		
		private Vector3 _prevCameraPos;

		private Vector2 _positionRange;

		private Vector3 _originalOffset;

		private Vector3 _tiltOffset;

		private Vector2 _previousTiltOffset;

		protected void Start()
		{
			_targetTransform = Target.transform;
			_targetZoom = Target.GetComponent<CameraZoom>();

			_gameObjectTransform = gameObject.transform;

			_tiltOffset = _gameObjectTransform.position;
			_originalOffset = _gameObjectTransform.localPosition;

			_currentScale = _gameObjectTransform.localScale.x;

			_prevCameraPos = _targetTransform.localPosition;

			
			_positionRange = ParallaxHelper.CalculateRange(SectorSize, Target.orthographicSize);
			
			CheckCameraScale();

			_prevCameraPos = _targetTransform.localPosition;

			_gameObjectTransform.localPosition = ParallaxHelper.MoveObject(ref _prevCameraPos, _positionRange, MaxScale,
				_currentScale, _gameObjectTransform.localScale.x, SideOffset, _originalOffset, minXAndY, maxXAndY);
		}

		protected void Update()
		{
			// Scale and position update only when the camera's local position differs from the
			// last one, so a zoom without movement waits for the next move.
			if(_targetTransform.localPosition != _prevCameraPos)
			{
				CheckCameraScale();

				_prevCameraPos = _targetTransform.localPosition;

				_gameObjectTransform.localPosition = ParallaxHelper.MoveObject(ref _prevCameraPos, _positionRange,
					MaxScale, _currentScale, _gameObjectTransform.localScale.x, SideOffset, _originalOffset,
					minXAndY, maxXAndY);
			}

			// Tilt works on world position, while the move above works on local position.
			_gameObjectTransform.position = ParallaxHelper.Tilt(ref _tiltOffset, ref _previousTiltOffset,
				TiltOffsetCoeficient, _currentScale, _gameObjectTransform.position);
		}

		private void CheckCameraScale()
		{
			// Scale grows linearly with zoom from 1 at zoom 1 to MaxScale at MaxZoom: MaxScale 2,
			// MaxZoom 3, Zoom 3 gives (1/2)*2+1 = 2; MaxZoom 1 divides by zero.
			_currentScale = ((MaxScale - 1) / (_targetZoom.MaxZoom - 1)) * (_targetZoom.Zoom - 1) + 1;
			_gameObjectTransform.localScale = new Vector3(_currentScale, _currentScale, _currentScale);
		}

	}
}
