/*
 * Parallax backdrop that follows a sector camera. Its scale tracks the camera zoom linearly.
 * Whenever the camera moves, ParallaxHelper recomputes the local position from the camera
 * position, a movement range derived from SectorSize and the orthographic size, and the configured
 * offsets and limits. A tilt adjustment from ParallaxHelper is applied to the world position every
 * frame.
 */
using Assets.ViewModel.Base;
using Assets.Views.Base.Common.Animations;
using Assets.Views.NGUI.Extensions.Cameras;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.MainScene.Sector {
public class SectorBackgroundParallax : MonoBehaviour {
    public Vector2 maxXAndY;
    public float MaxScale = 2f;
    public Vector2 minXAndY;
    public Camera Target;
    public Vector2 SectorSize;

    public Vector2 SideOffset = new Vector2(3, 3);

    public Vector2 TiltOffsetCoeficient = new Vector2(3, 3);

    private CameraZoom _targetZoom;
    private Transform _targetTransform, _gameObjectTransform;

    private float _currentScale;
    private Vector3 _prevCameraPos;

    private Vector2 _positionRange;

    private Vector3 _originalOffset;

    private Vector3 _tiltOffset;
    private Vector2 _previousTiltOffset;

    protected void Start()
    {
        // Target must carry a CameraZoom component, because CheckCameraScale reads it.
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

        _gameObjectTransform.localPosition = ParallaxHelper.MoveObject(ref _prevCameraPos, _positionRange, MaxScale, _currentScale, _gameObjectTransform.localScale.x, SideOffset, _originalOffset, minXAndY, maxXAndY);
    }

    protected void Update()
    {
        // Scale and position are recomputed only on frames where the camera has moved. A zoom
        // without movement leaves the scale as it was until the next move.
        if (_targetTransform.localPosition != _prevCameraPos)
        {
            CheckCameraScale();
            _prevCameraPos = _targetTransform.localPosition;
            _gameObjectTransform.localPosition = ParallaxHelper.MoveObject(ref _prevCameraPos, _positionRange, MaxScale, _currentScale, _gameObjectTransform.localScale.x, SideOffset, _originalOffset, minXAndY, maxXAndY);
        }

        _gameObjectTransform.position = ParallaxHelper.Tilt(ref _tiltOffset, ref _previousTiltOffset, TiltOffsetCoeficient, _currentScale, _gameObjectTransform.position);
    }

    /// <summary>
    /// Maps zoom 1 to scale 1 and MaxZoom to MaxScale. Example: MaxScale 2, MaxZoom 3 and Zoom 2
    /// give (2-1)/(3-1)*(2-1)+1 = 1.5. A MaxZoom of exactly 1 divides by zero.
    /// </summary>
    private void CheckCameraScale()
    {
        _currentScale = (MaxScale - 1f) / (_targetZoom.MaxZoom - 1f) * (_targetZoom.Zoom - 1f) + 1f;
        _gameObjectTransform.localScale = new Vector3(_currentScale, _currentScale, _currentScale);
    }
}
}
