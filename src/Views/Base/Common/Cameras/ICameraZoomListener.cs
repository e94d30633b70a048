/*
 * Observer that receives the CameraZoom which raised a zoom notification.
 */
namespace Assets.Views.Base.Common.Cameras
{
	public interface ICameraZoomListener
	{
		void OnCameraZoomed(CameraZoom source);
	}
}
