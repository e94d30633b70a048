/*
 * Connects a global map context to two scroll controllers, one for the normal map and one for
 * Towers mode, and to the child controllers that show sectors, raids, locations, towers and units.
 * OnAwake wires the controller events. Bind pushes the current rect into the context, subscribes
 * to context changes, binds the children and then applies the current mode. Positions flow both
 * ways: controller moves are written into the context under the _ignorePosChanges guard, and
 * context changes move the controller for the active mode. The children's activity flags are
 * combined with CommandExecuting into GlobalMapBusy, and the go-home button is shown when the
 * player's position lies outside the view.
 */
using System;
using System.Collections;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Units;
using Assets.Views.Base.Common.Misc;
using Assets.Views.NGUI.Controls.MainScene.Map.Mines;
using Assets.Views.NGUI.Controls.MainScene.Map.Raids;
using Assets.Views.NGUI.Controls.MainScene.Map.Sectors;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.NGUI.Controls.MainScene.Map.Towers;
using Assets.Views.Base.Controls.MainScene.Map.Units;
using Assets.Views.NGUI.Controls.MainScene.Navigation;
using Assets.Views.NGUI.Extensions.Cameras;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.MainScene.Map
{
    [RequireComponent(typeof(UIPanel))]
    public class GlobalMapView : GlobalMapBaseView, IGentlyDisabler, ICameraZoomListener
    {
        #region Fields

        #region Childs
        public GlobalMapSectorsController Sectors;
        public GlobalMapRaidLocationsController Raids;
        public GlobalMapLocationsController Locations;
        public Towers.GlobalMapTowerLocationsController TowerLocations;
        public Towers.GlobalMapTowerLocationsAreaController TowerLocationsArea;

        public GlobalMapUnitsController Units;
        #endregion

        #region Controllers
        /// <summary>
        /// Drives the normal map; ControllerTowers is used instead whenever IsTowersMode is true.
        /// </summary>
        public GlobalMapScrollViewController Controller;
        public GlobalMapScrollViewController ControllerTowers;
        #endregion

        public GameObject MapCameraObject;

        /// <summary>
        /// Set while a controller position is written into the context. If the context's change
        /// event fires during that Set, CurrentPositionOnChange returns early instead of writing
        /// the same position back and stopping the camera.
        /// </summary>
        private bool _ignorePosChanges;
        private UIPanel _mapPanel;
        #endregion

        #region Events
        public event Action CurrentPositionChanged;
        #endregion

        #region Properties
        /// <summary>
        /// A gently disabled map stays active but is hidden by panel alpha 0 and an inactive
        /// camera, and its context is disabled.
        /// </summary>
        public bool GentlyDisabled { get; private set; }

        private bool IsTowersMode
        {
            get
            {
                // False while no context is bound, so normal mode is the fallback.
                return Context != null && Context.GlobalMapMode.Value == GlobalMapContext.GlobalMapStates.Towers;
            }
        }

        private UIPanel MapPanel
        {
            // Fetched once and cached; the RequireComponent attribute guarantees a UIPanel on this
            // object.
            get { return _mapPanel ?? (_mapPanel = GetComponent<UIPanel>()); }
        }

        public GlobalMapContext.GlobalMapStates GlobalMapState
        {
            get { return Context.GlobalMapMode; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Registers this view in MainSceneView.Modules.Map, which OnDestroyed clears. Both
        /// controllers route virtual origin changes to the same refresh, and a change in any
        /// child's activity flag recomputes the busy state.
        /// </summary>
        protected override void OnAwake()
        {
            MainSceneView.Modules.Map = this;
            Controller.MapRectChanged += ControllerOnMapRectChanged;
            Controller.PositionChanged += ControllerOnPositionChanged;
            
            
            ControllerTowers.MapRectChanged += ControllerTowersOnMapRectChanged;
            ControllerTowers.PositionChanged += ControllerTowersOnPositionChanged;

            Sectors.ActivationRunning.OnChange += ActivityRunningPropertyChanged;
            Raids.ActivationRunning.OnChange += ActivityRunningPropertyChanged;
            Locations.ActivationRunning.OnChange += ActivityRunningPropertyChanged;
            TowerLocations.ActivationRunning.OnChange += ActivityRunningPropertyChanged;
            Units.ActivationRunning.OnChange += ActivityRunningPropertyChanged;

            Controller.VirtualPositionChanged += VirtualPositionChanged;
            ControllerTowers.VirtualPositionChanged += VirtualPositionChanged;
        }

        /// <summary>
        /// Child positions depend on the virtual block origin, so a change of origin forces all
        /// five item controllers to redraw.
        /// </summary>
        public void VirtualPositionChanged()
        {
            Sectors.ForceUpdate();
            Raids.ForceUpdate();
            Locations.ForceUpdate();
            TowerLocations.ForceUpdate();
            Units.ForceUpdate();
        }

        /// <summary>
        /// Does nothing if the object is inactive or not gently disabled, so repeated calls are
        /// harmless; DisableGently mirrors it.
        /// </summary>
        public void EnableGently()
        {
            if (!gameObject.activeSelf || !GentlyDisabled)
                return;

            GentlyDisabled = false;
            MapPanel.alpha = 1;
            MapCameraObject.SetActive(true);
            ((IContext) Context).Enable();
        }

        public void DisableGently()
        {
            if (!gameObject.activeSelf || GentlyDisabled)
                return;

            GentlyDisabled = true;
            MapPanel.alpha = 0;
            MapCameraObject.SetActive(false);
            ((IContext) Context).Disable();
        }

        protected override void OnDestroyed()
        {
            MainSceneView.Modules.Map = null;
        }

        /// <summary>
        /// The rect for the active mode is pushed before the children bind. Both position
        /// properties share one handler, which reads the property that matches the mode.
        /// OnModeChanged runs last so that the controller moves to the stored position and
        /// GlobalMapUtils points at it.
        /// </summary>
        protected override void Bind()
        {
            if(Context == null)
                return;

            if (IsTowersMode)
            {
                Context.CurrentTowersRect.Set(ControllerTowers.CurrentRect);
            }
            else
            {
                Context.CurrentRect.Set(Controller.CurrentRect);
            }

            UpdateCurrentController();
            Context.CurrentPosition.OnChange += CurrentPositionOnChange;
            Context.CurrentTowersPosition.OnChange += CurrentPositionOnChange;
            Context.GlobalMapMode.OnChange += OnModeChanged;
            Context.CommandExecuting.OnChange += ActivityRunningPropertyChanged;

            Sectors.Bind(Context.Sectors);
            Raids.Bind(Context.Raids);
            Locations.Bind(Context.Locations);
            TowerLocations.Bind(Context.TowerLocations);
            TowerLocationsArea.Bind(Context);
            Units.Bind(Context.Units);

            OnModeChanged();
        }

        /// <summary>
        /// Handlers are detached before Context.Clear, so any change events raised while clearing
        /// don't reach this view. TowerLocationsArea is unbound with the context it was bound to.
        /// </summary>
        protected override void Unbind()
        {
            if (Context == null)
                return;

            Context.CurrentPosition.OnChange -= CurrentPositionOnChange;
            Context.CurrentTowersPosition.OnChange -= CurrentPositionOnChange;
            Context.GlobalMapMode.OnChange -= OnModeChanged;
            Context.CommandExecuting.OnChange -= ActivityRunningPropertyChanged;

            Context.Clear();
            Sectors.Unbind();
            Raids.Unbind();
            Units.Unbind();
            Locations.Unbind();
            TowerLocations.Unbind();
            TowerLocationsArea.Unbind(Context);
        }

        private void ControllerOnPositionChanged()
        {
            if (Context == null)
                return;

            _ignorePosChanges = true;
            Context.CurrentPosition.Set(Controller.CurrentPosition);
            _ignorePosChanges = false;
        }

        private void ControllerOnMapRectChanged()
        {
            if (Context == null)
                return;

            Context.CurrentRect.Set(Controller.CurrentRect);
        }

        /// <summary>
        /// Unlike the normal controller, tower moves refresh the go-home button here; in normal
        /// mode the refresh comes from Update during drags.
        /// </summary>
        private void ControllerTowersOnPositionChanged()
        {
            if (Context == null)
                return;

            _ignorePosChanges = true;
            Context.CurrentTowersPosition.Set(ControllerTowers.CurrentPosition);
            _ignorePosChanges = false;

            UpdateGoHomeButton();
        }

        private void ControllerTowersOnMapRectChanged()
        {
            if (Context == null)
                return;

            Context.CurrentTowersRect.Set(ControllerTowers.CurrentRect);
        }

        /// <summary>
        /// Applies the stored position with the new mode first, and then redirects
        /// GlobalMapUtils.CurrentController.
        /// </summary>
        protected void OnModeChanged()
        {
            CurrentPositionOnChange();
            UpdateCurrentController();
        }

        protected void UpdateCurrentController()
        {
            GlobalMapUtils.Instance.CurrentController = !IsTowersMode
                                                        ? Controller
                                                        : ControllerTowers;
        }

        /// <summary>
        /// Only the normal controller's drag state triggers the per-frame refresh.
        /// </summary>
        protected void Update()
        {
            if (Controller.isViewDragMove)
            {
                UpdateGoHomeButton();
            }
        }

        /// <summary>
        /// Waits one frame after the position was assigned before forcing a visible-rect refresh.
        /// The context may have been unbound during that frame, hence the null check.
        /// </summary>
        private IEnumerator UpdateGoHomeButtonOnNextFrame()
        {
            yield return null;

            if(Context == null)
                yield break;

            GlobalMapScrollViewController controller = !IsTowersMode
                                                       ? Controller
                                                       : ControllerTowers;
            controller.RefreshVisibleRectForced();
            UpdateGoHomeButton();
        }

        private void UpdateGoHomeButton()
        {
            if (MainSceneView.GoHomeButton == null)
                return;

            var controller = !IsTowersMode
                                 ? Controller
                                 : ControllerTowers;

            var playerPos = Context.UserPosition.Value;
            Vector3 playerRealPos = controller.MapPosToRealPosVirtual(playerPos);

            // The view position's y is negated before the containment test against the view rect.
            var viewRect = controller.GetViewRect();
            var viewPos = controller.GetViewPosition();
            viewPos.y = -viewPos.y;

            var isPlayerOutOfView = !viewRect.Contains(viewPos);
            var inVisibleRect = controller.VisibleRect.Contains(playerPos);

            // In Towers mode the player counts as visible when they are within distance 50 of the
            // towers controller's position or inside its visible rect; this replaces the result
            // computed above.
            if (IsTowersMode)
            {
                if(UnitWrapperReadOnly.GetDistance(playerPos, ControllerTowers.CurrentPosition) < 50 || ControllerTowers.VisibleRect.Contains(playerPos))
                {
                    inVisibleRect = true;
                }
                else
                {
                    inVisibleRect = false;
                }
            }

            if (isPlayerOutOfView && !inVisibleRect)
            {
                // Flips y back to its original sign unless the map y axis is inverted, in which
                // case it stays negated.
                if (!GlobalMapUtils.Instance.InvertMapAxisY)
                    viewPos.y = -viewPos.y;

                MainSceneView.GoHomeButton.UpdateStaticButton(playerRealPos, viewPos, CalculateDistance(playerPos));
            }
            else
                MainSceneView.GoHomeButton.Hide();
        }

        /// <summary>
        /// Stops camera motion on the normal controller in either mode, moves the active
        /// controller, schedules the button refresh for the next frame, and then redraws the rulers
        /// and raises CurrentPositionChanged.
        /// </summary>
        private void CurrentPositionOnChange()
        {
            if (_ignorePosChanges)
            {
                return;
            }

            Controller.View.StopMoveCamera();
            if (IsTowersMode)
            {
                ControllerTowers.CurrentPosition = Context.CurrentTowersPosition.Value;
            }
            else
            {
                Controller.CurrentPosition = Context.CurrentPosition.Value;
            }

            StartCoroutine(UpdateGoHomeButtonOnNextFrame());
            
            UpdateRulers();
            if (CurrentPositionChanged != null)
                CurrentPositionChanged();
        }

        /// <summary>
        /// Both rulers rescale to the new zoom and are redrawn for the current map state; a missing
        /// ruler is skipped.
        /// </summary>
        public void OnCameraZoomed(CameraZoom zoom)
        {
            if (MainSceneView.RulersHorizontal != null)
            {
                MainSceneView.RulersHorizontal.UpdateScale(zoom.Zoom);
                MainSceneView.RulersHorizontal.UpdateRuler(GlobalMapState);
            }

            if (MainSceneView.RulersVertical != null)
            {
                MainSceneView.RulersVertical.UpdateScale(zoom.Zoom);
                MainSceneView.RulersVertical.UpdateRuler(GlobalMapState);
            }
        }
        
        /// <summary>
        /// Measures from the active controller's position to pos. 12.345 becomes 12.3 by truncation
        /// to one decimal, 250.7 becomes 250 by flooring, and 1234.5 is truncated to 1234, divided
        /// to 1.234 and rounded to 1.2 under the thousands key.
        /// </summary>
        private string CalculateDistance(MapPosStruct pos)
        {
            var cpos = !IsTowersMode
                           ? Controller.CurrentPosition
                           : ControllerTowers.CurrentPosition;

            var dist = UnitWrapperReadOnly.GetDistance(pos, cpos);

            if (dist >= 100)
            {
                if (dist >= 1000)
                {
                    dist = (long)dist / 1000f;
                    return Localizer.Instance.Localize("forms-globalMap-goHomeButton-1000kilometers", Math.Round(dist, 1));
                }

                dist = Math.Floor(dist);
            }
            else
                dist = (long)(dist * 10) / 10d;

            return Localizer.Instance.Localize("forms-globalMap-goHomeButton-kilometers", dist);
        }

        /// <summary>
        /// The map counts as busy while a command runs or while any of the five children is
        /// activating.
        /// </summary>
        private void ActivityRunningPropertyChanged()
        {
            var commandExecuting = Context.CommandExecuting.Value;
            var sectorsBusy = Sectors.ActivationRunning.Value;
            var raidsBusy = Raids.ActivationRunning.Value;
            var locationsBusy = Locations.ActivationRunning.Value;
            var towerLocationsBusy = TowerLocations.ActivationRunning.Value;
            var unitsBusy = Units.ActivationRunning.Value;

            var busy = commandExecuting || sectorsBusy || raidsBusy || locationsBusy || towerLocationsBusy || unitsBusy;
            Context.GlobalMapBusy.Set(busy);
        }

        private void InitRulers()
        {
            if (MainSceneView.RulersHorizontal != null)
            {
                MainSceneView.RulersHorizontal.SetController(Controller);
            }

            if (MainSceneView.RulersVertical != null)
            {
                MainSceneView.RulersVertical.SetController(Controller);
            }
        }

        /// <summary>
        /// Redraws whichever rulers exist for the current map state.
        /// </summary>
        private void UpdateRulers()
        {
            if (MainSceneView.RulersHorizontal != null)
            {
                MainSceneView.RulersHorizontal.UpdateRuler(GlobalMapState);
            }

            if (MainSceneView.RulersVertical != null)
            {
                MainSceneView.RulersVertical.UpdateRuler(GlobalMapState);
            }
        }
        #endregion
    }
}
