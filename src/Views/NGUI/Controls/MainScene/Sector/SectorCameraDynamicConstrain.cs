/*
 * Keeps a widget's top and bottom anchor offsets proportional to the camera's zoom. Start seeds
 * the stored zoom from the camera's orthographic size and applies it once. Later OnCameraZoomed
 * calls reapply it only when the zoom has changed, and each update then makes the camera constrain
 * itself to the widget again.
 */
using Assets.Views.NGUI.Extensions.Cameras;
using UnityEngine;
using System;

namespace Assets.Views.NGUI.Controls.MainScene.Sector
{
    public class SectorCameraDynamicConstrain : MonoBehaviour, ICameraZoomListener
    {
        public UIWidget TargetWidget;
        public UIDraggableCamera TargetCamera;
        public int TopConstrain = 300;
        public int BottomConstrain = -300;
        private float _prevCameraZoom = 1.0f;

        public Vector2 SectorSize
        {
            get { return new Vector2(TargetWidget.width, TargetWidget.height); }
        }

        protected void Start()
        {
            if (TargetCamera != null)
            {
                _prevCameraZoom = TargetCamera.GetComponent<Camera>().orthographicSize;
                UpdateWidgetAnchors(_prevCameraZoom);
            }
        }

        #region Implementation of ICameraZoomListener

        public void OnCameraZoomed(CameraZoom targetZoom)
        {
            // Changes under 0.0001 are ignored, so repeated notifications at the same zoom neither
            // rewrite the anchors nor re-run the camera constraint.
            if (targetZoom == null || Math.Abs(_prevCameraZoom - targetZoom.Zoom) < 0.0001f)
                return;
            _prevCameraZoom = targetZoom.Zoom;
            UpdateWidgetAnchors(targetZoom.Zoom);
        }

        #endregion

        protected void UpdateWidgetAnchors(float scale)
        {
            if (TargetWidget == null)
                return;
            // Offsets are truncated to int: with the defaults and scale 1.5, bottom becomes -450
            // and top becomes 450.
            TargetWidget.bottomAnchor.absolute = (int) (BottomConstrain*scale);
            TargetWidget.topAnchor.absolute = (int) (TopConstrain*scale);
            if (TargetCamera != null)
            {
                // Runs after both anchors are set, so the camera is constrained against the
                // resized widget.
                TargetCamera.ConstrainToBounds(true);
            }
        }
    }
}
