/*
 * Zoom listener that maps the normalized zoom onto an offset added to its position, a rotation
 * slerped between two Euler angles, and a scale lerped between two vectors.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Cameras
{
    public class CameraZoomTranformChanger: MonoBehaviour, ICameraZoomListener
    {
        public Vector3 Offset;
        public Vector3 RotationFrom;
        public Vector3 RotationTo;

        public Vector3 ScaleFrom = new Vector3(1, 1, 1);
        public Vector3 ScaleTo = new Vector3(1, 1, 1);

        private Vector3 _lastOffset = new Vector3(0, 0, 0);

        void ICameraZoomListener.OnCameraZoomed(CameraZoom source)
        {
            var rotationFrom = Quaternion.Euler(RotationFrom);
            var rotationTo = Quaternion.Euler(RotationTo);
            
            var deltaZoom = source.MaxZoom - source.MinZoom;
            var currentDeltaZoom = source.Zoom - source.MinZoom;
            // Gives 0 at MinZoom and 1 at MaxZoom; Lerp and Slerp clamp values outside that range.
            var current = currentDeltaZoom/deltaZoom;

            var newOffset = Vector3.Lerp(Vector3.zero, Offset, current);

            // Only the change since the last call is added, so other movement of the object is
            // kept and the offset is never applied twice.
            transform.localPosition += (newOffset - _lastOffset);
            _lastOffset = newOffset;
            transform.rotation = Quaternion.Slerp(rotationFrom, rotationTo, current);
            transform.localScale = Vector3.Lerp(ScaleFrom, ScaleTo, current);
        }
    }
}
