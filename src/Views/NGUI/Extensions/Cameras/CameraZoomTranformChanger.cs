/*
 * Interpolates this object's world rotation, local scale and a local position offset by where the
 * camera's Zoom lies between MinZoom and MaxZoom, each time a zoom is broadcast.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Cameras
{
    public class CameraZoomTranformChanger : MonoBehaviour, ICameraZoomListener
    {
        public Vector3 RotationFrom;
        public Vector3 RotationTo;

        public Vector3 ScaleFrom = new Vector3(1, 1, 1);
        public Vector3 ScaleTo = new Vector3(1, 1, 1);

        public Vector3 Offset;
        private Vector3 _lastOffset = new Vector3(0, 0, 0);

        #region Implementation of ICameraZoomListener

        void ICameraZoomListener.OnCameraZoomed(CameraZoom source)
        {
            Quaternion startRot = Quaternion.Euler(RotationFrom);
            Quaternion endRot = Quaternion.Euler(RotationTo);

            float diff = source.MaxZoom - source.MinZoom;
            float curDiff = source.Zoom - source.MinZoom;

            float lerpBy = curDiff / diff;

            Vector3 newOffset = Vector3.Lerp(Vector3.zero, Offset, lerpBy);

            // Only the change in offset is added, so other movement of the object is kept; e.g.
            // with Offset (10,0,0), fractions 0.25 then 0.5 move it 2.5 and then 2.5 more.
            transform.localPosition += (newOffset - _lastOffset);
            _lastOffset = newOffset;

            transform.rotation = Quaternion.Slerp(startRot, endRot, lerpBy);

            transform.localScale = Vector3.Lerp(ScaleFrom, ScaleTo, lerpBy);
        }

        #endregion
    }
}
