/*
 * Uses the tower camera zoom while towers mode is on and the base controller's zoom otherwise.
 */
using Assets.Views.NGUI.Controls.MainScene.Map.Towers;
using Assets.Views.NGUI.Extensions.Cameras;

namespace Assets.Views.Nords.Controls.MainScene.Map.Towers {
  public class NordsGlobalMapTowerLocationsController : GlobalMapTowerLocationsController {
    public CameraZoom CurrentCameraTower;

    public override CameraZoom CurrentCameraZoom {
      get { return IsTowersMode ? CurrentCameraTower : base.CurrentCameraZoom; }
    }
  }
}
