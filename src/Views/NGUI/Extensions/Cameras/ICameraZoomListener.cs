/*
 * Receives the source CameraZoom when a camera zooms.
 */
using Assets.Views.NGUI.Extensions.Cameras;
using UnityEngine;


namespace Assets.Views.NGUI.Extensions.Cameras
{
    public interface ICameraZoomListener
    {
       void OnCameraZoomed(CameraZoom source);
    }
}
