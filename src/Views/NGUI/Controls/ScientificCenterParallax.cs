/*
 * Moves this object vertically with a tech tree's scroll offset and tilts its world position every
 * frame. Start finds the scene's TechTreeElementCount, derives a position range from its element
 * count, and stores the starting local position. Update feeds the tree's CurrentOffset through
 * ParallaxHelper.MoveObject, keeps only the y it returns, then passes the world position through
 * ParallaxHelper.Tilt.
 */
using Assets.Views.Base.Common.Animations;
using UnityEngine;

namespace Assets.Views.NGUI.Controls
{
    public class ScientificCenterParallax : MonoBehaviour
    {
        public Vector2 TiltOffsetCoeficient = new Vector2(3, 3);
        public TechTreeElementCount TechCountObject;

        public Vector2 Max;
        public Vector2 Min;

        public float ElementSize = 349f;
        public Vector2 SideOffset = new Vector2(0, 300);

        private Vector3 _prevTargetPos;
        private Transform _gameObjectTransform;

        private Vector3 _tiltOffset;
        private Vector2 _previousTiltOffset;


        private Vector2 _positionRange;
        private Vector3 _originalOffset;

        protected void Start()
        {
            // Replaces any inspector-assigned TechCountObject with the first one found; both Start
            // and Update need one to exist.
            TechCountObject = (TechTreeElementCount) FindObjectOfType(typeof (TechTreeElementCount));
            // With 10 elements and the default ElementSize, the size passed in is (900, 3490).
            _positionRange = ParallaxHelper.CalculateRange(new Vector2(900, TechCountObject.ElementCount*ElementSize), 1);
            _gameObjectTransform = gameObject.transform;
            _originalOffset = _gameObjectTransform.localPosition;
        }

        protected void Update()
        {
            _prevTargetPos.y = TechCountObject.CurrentOffset;

            float y = ParallaxHelper.MoveObject(ref _prevTargetPos, _positionRange, 1, 1, _gameObjectTransform.localScale.x, SideOffset, _originalOffset, Min, Max).y;
            // Only y comes from MoveObject; x and z keep their current values.
            _gameObjectTransform.localPosition = new Vector3(_gameObjectTransform.localPosition.x, y, _gameObjectTransform.localPosition.z);

            // The tilt state is carried between frames through the two ref fields.
            _gameObjectTransform.position = ParallaxHelper.Tilt(ref _tiltOffset, ref _previousTiltOffset, TiltOffsetCoeficient, 1,_gameObjectTransform.position);
        }
    }
}
