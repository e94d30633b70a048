/*
 * Scales a widget's top and bottom anchor offsets with camera zoom, then makes the draggable
 * camera keep to the new bounds. Start seeds the zoom with the camera's orthographic size.
 */
using Assets.Views.Base.Common.Cameras;
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Sector
{
	public class SectorCameraDynamicConstrain : MonoBehaviour, ICameraZoomListener
	{
		public UIWidget TargetWidget;

		public int TopConstrain = 300;

		public int BottomConstrain = -300;

		public UIDraggableCamera TargetCamera;

		private float _prevCameraZoom = 1f;

		public Vector2 SectorSize
		{
			get
			{
				return new Vector2(TargetWidget.width, TargetWidget.height);
			}
		}


		protected void Start()
		{
			if (TargetCamera != null)
			{
				_prevCameraZoom = TargetCamera.GetComponent<Camera>().orthographicSize;
				UpdateWidgetAnchors(_prevCameraZoom);
			}
		}

		public void OnCameraZoomed(CameraZoom targetZoom)
		{
			// Zoom changes smaller than 0.0001 are ignored.
			if (targetZoom == null || Mathf.Abs(_prevCameraZoom - targetZoom.Zoom) < 0.0001f)
			{
				return;
			}

			_prevCameraZoom = targetZoom.Zoom;
			UpdateWidgetAnchors(targetZoom.Zoom);
		}
		protected void UpdateWidgetAnchors(float scale)
		{
			if (TargetWidget == null)
			{
				return;
			}
			// With the defaults, zoom 1.5 puts the anchors at -450 and 450.
			TargetWidget.bottomAnchor.absolute = (int)(BottomConstrain * scale);
			TargetWidget.topAnchor.absolute = (int)(TopConstrain * scale);

			if (TargetCamera != null)
			{
				TargetCamera.ConstrainToBounds(true);
			}
		}
	}
}
