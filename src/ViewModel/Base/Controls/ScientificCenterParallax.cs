using UnityEngine;
using Assets.Views.Base.Common.Misc;

namespace Assets.ViewModel.Base.Controls
{
    /// <summary>
    /// Moves this object vertically with the tech tree's scroll offset, then applies a tilt offset.
    /// </summary>
    public class ScientificCenterParallax : MonoBehaviour
    {
        public float ElementSize = 349f;
        public TechTreeElementCount TechCountObject;
        public Vector2 TiltOffsetCoeficient = new Vector2(3f, 3f);
        public Vector2 SideOffset = new Vector2(0f, 300f);
        public Vector2 Max;
        public Vector2 Min;
        
        private Vector3 _prevTargetPos;
        private Transform _gameObjectTransform;
        private Vector3 _tiltOffset;
        private Vector2 _previousTiltOffset;
        private Vector2 _positionRange;
        private Vector3 _originalOffset;

        // Use this for initialization
        protected void Start()
        {
            // Needs a TechTreeElementCount in the scene; otherwise the next line throws
            // NullReferenceException.
            TechCountObject = (TechTreeElementCount)FindObjectOfType(typeof(TechTreeElementCount));
            // Range is 900 wide and ElementCount * ElementSize tall, e.g. 10 elements give 3490.
            // It is computed once here, so later ElementCount changes are ignored.
            _positionRange = ParallaxHelper.CalculateRange(new Vector2(900, TechCountObject.ElementCount * ElementSize), 1f);
            _gameObjectTransform = gameObject.transform;
            _originalOffset = _gameObjectTransform.localPosition;
        }

        // Update is called once per frame
        protected void Update()
        {
            // Only y follows the scroll; x keeps its default.
            _prevTargetPos.y = TechCountObject.CurrentOffset;
            
            float yPosition = ParallaxHelper.MoveObject(ref _prevTargetPos, _positionRange,
                               1f, 1f,
                               _gameObjectTransform.localScale.x, SideOffset, _originalOffset, Min, Max).y;

            // Only y comes from MoveObject; x and z are kept.
            _gameObjectTransform.localPosition = new Vector3(_gameObjectTransform.localPosition.x, yPosition, _gameObjectTransform.localPosition.z);

            // Tilt is applied to the world position after the local y update.
            _gameObjectTransform.position = ParallaxHelper.Tilt(ref _tiltOffset, ref _previousTiltOffset,
                          TiltOffsetCoeficient,
                          1f, _gameObjectTransform.position);
        }
    }
}
