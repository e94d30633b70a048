/*
 * Binds the global map context to two scroll views, one for the regular map and one for towers,
 * and to the child controllers that draw sectors, raids, mine locations, towers and units.
 * Position flows both ways. Scroll events write into the context under the _ignorePosChanges
 * guard, and context changes to the position, the tower position or the map mode move the scroll
 * view that matches the current mode. After each move it refreshes the go-home button one frame
 * later, then the rulers and the raid wizard hint. Busy flags from the context and the child
 * controllers are folded into GlobalMapBusy.
 */
using System;
using System.Collections;
using Assets.Model.Base.Gameplay.Units;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Controls.Wizard;
using Assets.Views.Base.Common.Cameras;
using Assets.Views.Base.Controls.MainScene.Map.Mines;
using Assets.Views.Base.Controls.MainScene.Map.Raids;
using Assets.Views.Base.Controls.MainScene.Map.Sectors;
using Assets.Views.Base.Controls.MainScene.Map.Towers;
using Assets.Views.Base.Controls.MainScene.Map.Units;
using Assets.Views.Base.Controls.MainScene.Navigation;
using UnityEngine;
using Localizer = Assets.Model.Base.Common.Localization.Localizer;

namespace Assets.Views.Base.Controls.MainScene.Map
{
    /// <summary>
    /// MapPanel fetches this UIPanel lazily. Gentle enable and disable work through its alpha.
    /// </summary>
    [RequireComponent(typeof (UIPanel))]
    public class GlobalMapView : GlobalMapBaseView, ICameraZoomListener, IGentlyDisabler
    {
        public GlobalMapSectorsController Sectors;
        public GlobalMapRaidLocationsController Raids;
        public GlobalMapLocationsController Locations;
        public GlobalMapTowerLocationsController TowerLocations;
        public GlobalMapTowerLocationsAreaController TowerLocationsArea;
        public GlobalMapUnitsController Units;
        public GlobalMapScrollViewController Controller;
        public GlobalMapScrollViewController ControllerTowers;
        public GameObject MapCameraObject;
        /// <summary>
        /// Set to true only while a scroll-view event writes into the context. Without it, the
        /// resulting OnChange would reach CurrentPositionOnChange and push the same position back
        /// into the scroll view.
        /// </summary>
        private bool _ignorePosChanges;
        private UIPanel _mapPanel;

        public event Action CurrentPositionChanged;

        public bool GentlyDisabled { get; private set; }

        /// <summary>
        /// False whenever Context is null, so callers fall back to the regular map controller.
        /// </summary>
        private bool IsTowersMode
        {
            get { return Context != null && Context.GlobalMapMode.Value == GlobalMapContext.GlobalMapStates.Towers; }
        }

        private UIPanel MapPanel
        {
            get { return _mapPanel ?? (_mapPanel = GetComponent<UIPanel>()); }
        }

        /// <summary>
        /// Unlike IsTowersMode, this has no null check, so it needs a bound Context.
        /// </summary>
        public GlobalMapContext.GlobalMapStates GlobalMapState
        {
            get { return Context.GlobalMapMode; }
        }

        /// <summary>
        /// Registers this view as the scene's map module and hooks both scroll views, with drag
        /// starts from either one going to the same handler. Five child controllers report their
        /// activation state into the busy flag. TowerLocationsArea is not among them.
        /// </summary>
        protected override void OnAwake()
        {
            MainSceneView.Modules.Map = this;

            Controller.MapRectChanged += ControllerOnMapRectChanged;
            Controller.PositionChanged += ControllerOnPositionChanged;
            Controller.DragStarted += ScrollViewOnDragStarted;

            ControllerTowers.MapRectChanged += ControllerTowersOnMapRectChanged;
            ControllerTowers.PositionChanged += ControllerTowersOnPositionChanged;
            ControllerTowers.DragStarted += ScrollViewOnDragStarted;

            Sectors.ActivationRunning.OnChange += ActivityRunningPropertyChanged;
            Raids.ActivationRunning.OnChange += ActivityRunningPropertyChanged;
            Locations.ActivationRunning.OnChange += ActivityRunningPropertyChanged;
            TowerLocations.ActivationRunning.OnChange += ActivityRunningPropertyChanged;
            Units.ActivationRunning.OnChange += ActivityRunningPropertyChanged;
        }

        /// <summary>
        /// Does nothing while the GameObject is inactive or when the map was not gently disabled.
        /// It undoes DisableGently step for step: alpha back to 1, map camera on, context enabled.
        /// </summary>
        public void EnableGently()
        {
            if (!gameObject.activeSelf || !GentlyDisabled)
            {
                return;
            }

            GentlyDisabled = false;
            MapPanel.alpha = 1f;
            MapCameraObject.SetActive(true);
            ((IContext) Context).Enable();
        }

        /// <summary>
        /// Hides the map by panel alpha and by switching off the map camera rather than
        /// deactivating the GameObject, so components and coroutines on it keep running. Repeated
        /// calls are ignored through GentlyDisabled.
        /// </summary>
        public void DisableGently()
        {
            if (!gameObject.activeSelf || GentlyDisabled)
            {
                return;
            }

            GentlyDisabled = true;
            MapPanel.alpha = 0f;
            MapCameraObject.SetActive(false);
            ((IContext) Context).Disable();
        }

        protected override void OnDestroyed()
        {
            MainSceneView.Modules.Map = null;
        }

        /// <summary>
        /// The context's rect is seeded from the scroll view for the current mode before any
        /// handlers are attached. The two position events and the mode event all route to
        /// CurrentPositionOnChange, so switching modes also moves the matching scroll view. The
        /// direct call at the end applies the initial position.
        /// </summary>
        protected override void Bind()
        {
            if (Context == null)
            {
                return;
            }

            if (IsTowersMode)
            {
                Context.CurrentTowersRect.Set(ControllerTowers.CurrentRect);
            }
            else
            {
                Context.CurrentRect.Set(Controller.CurrentRect);
            }
            Context.CurrentPosition.OnChange += CurrentPositionOnChange;
            Context.CurrentTowersPosition.OnChange += CurrentPositionOnChange;
            Context.GlobalMapMode.OnChange += CurrentPositionOnChange;
            Context.CommandExecuting.OnChange += ActivityRunningPropertyChanged;

            Sectors.Bind(Context.Sectors);
            Raids.Bind(Context.Raids);
            Locations.Bind(Context.Locations);
            TowerLocations.Bind(Context.TowerLocations);
            TowerLocationsArea.Bind(Context);
            Units.Bind(Context.Units);

            CurrentPositionOnChange();
        }

        /// <summary>
        /// Handlers are removed before Context.Clear(), so any changes that clearing makes do not
        /// reach this view. TowerLocationsArea receives the context here, as in Bind.
        /// </summary>
        protected override void Unbind()
        {
            if (Context == null)
            {
                return;
            }

            Context.CurrentPosition.OnChange -= CurrentPositionOnChange;
            Context.CurrentTowersPosition.OnChange -= CurrentPositionOnChange;
            Context.GlobalMapMode.OnChange -= CurrentPositionOnChange;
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
            {
                return;
            }

            // The write below raises CurrentPosition.OnChange synchronously into
            // CurrentPositionOnChange, and the flag makes it return early.
            _ignorePosChanges = true;
            {
                Context.CurrentPosition.Set(Controller.CurrentPosition);
            }
            _ignorePosChanges = false;
        }

        private void ControllerOnMapRectChanged()
        {
            if (Context == null)
            {
                return;
            }

            Context.CurrentRect.Set(Controller.CurrentRect);
        }

        /// <summary>
        /// Unlike the regular controller, this refreshes the go-home button on every tower-map
        /// position change. The regular map relies on Update while dragging.
        /// </summary>
        private void ControllerTowersOnPositionChanged()
        {
            if (Context == null)
            {
                return;
            }

            _ignorePosChanges = true;
            {
                Context.CurrentTowersPosition.Set(ControllerTowers.CurrentPosition);
            }
            _ignorePosChanges = false;

            UpdateGoHomeButton();
        }

        private void ControllerTowersOnMapRectChanged()
        {
            if (Context == null)
            {
                return;
            }

            Context.CurrentTowersRect.Set(ControllerTowers.CurrentRect);
        }

        /// <summary>
        /// Runs every frame but only refreshes the button while the regular controller is
        /// drag-moving. The tower view is covered by its position event.
        /// </summary>
        private void Update()
        {
            if (Controller.isViewDragMove)
            {
                UpdateGoHomeButton();
            }
        }

        /// <summary>
        /// Waits one frame after CurrentPositionOnChange moved the scroll view. Context is checked
        /// again because it may have been cleared in between.
        /// </summary>
        private IEnumerator UpdateGoHomeButtonOnNextFrame()
        {
            yield return null;

            if (Context == null)
            {
                yield break;
            }

            UpdateGoHomeButton();
        }

        /// <summary>
        /// Shows the button only when the view centre lies outside the view rect and the user's
        /// position is not in sight. The y of the view position is negated before the containment
        /// test. In towers mode the visibility result is recomputed, and the user counts as in
        /// sight when within distance 50 of the tower view's centre or inside its visible rect.
        /// </summary>
        private void UpdateGoHomeButton()
        {
            if (MainSceneView.GoHomeButton == null)
            {
                return;
            }

            var scroll = IsTowersMode ? ControllerTowers : Controller;

            var userPos = Context.UserPosition.Value;
            var userPosOnScreen = scroll.MapPosToRealPosition(userPos);
            var viewRect = scroll.GetViewRect();

            var viewPos = scroll.GetViewPosition();
            viewPos.y = -viewPos.y;

            var isNotInHome = !viewRect.Contains(viewPos);
            var isUserInSight = scroll.VisibleRect.Contains(userPos);

            if (IsTowersMode)
            {
                if (UnitWrapperReadOnly.GetDistance(userPos, ControllerTowers.CurrentPosition) < 50 ||
                    ControllerTowers.VisibleRect.Contains(userPos))
                {
                    isUserInSight = true;
                }
                else
                {
                    isUserInSight = false;
                }
            }

            if (isNotInHome && !isUserInSight)
            {
                MainSceneView.GoHomeButton.UpdateStaticButton(userPosOnScreen, viewPos, CalculateDistance(userPos));
            }
            else
            {
                MainSceneView.GoHomeButton.Hide();
            }
        }

        /// <summary>
        /// Returns early for changes this view made itself. Otherwise it stops camera motion and
        /// copies the context position into the scroll view for the current mode. It then schedules
        /// the button refresh, updates the rulers and pokes the raid wizard, zooms to maximum in
        /// towers mode when the context asks for it, and finally raises CurrentPositionChanged for
        /// outside listeners.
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

            // HACK For blinking Wizard arrow
            Raids.NotifyMapUpdated();

            if (IsTowersMode && Context.NeedMaxCameraZoom)
            {
                var cameraZoom = MapCameraObject.GetComponent<CameraZoom>();
                if (cameraZoom != null)
                {
                    cameraZoom.PerformZoomChange(cameraZoom.MaxZoom);
                }
            }

            if (CurrentPositionChanged != null)
                CurrentPositionChanged();
        }

        /// <summary>
        /// Dragging switches off the wizard only while the app model is active and a context is
        /// bound.
        /// </summary>
        private void ScrollViewOnDragStarted()
        {
            if (!Model.Base.AppModel.IsActive)
            {
                return;
            }

            if (Context != null)
            {
                WizardManager.DisableByGlobalMapDrag();
            }
        }

        /// <summary>
        /// Each ruler gets its scale from the new zoom before it redraws for the current map state.
        /// A ruler that is absent is skipped.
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
        /// Measures from the centre of the active scroll view and truncates rather than rounds
        /// below 1000. 57.38 becomes 57.3, 345.9 becomes 345, and 2718.9 becomes 2718/1000 = 2.718,
        /// then rounds to 2.7. Values of 1000 and above use a separate localization key.
        /// </summary>
        private string CalculateDistance(MapPosStruct pos)
        {
            var callerPos = IsTowersMode ? ControllerTowers.CurrentPosition : Controller.CurrentPosition;

            var distance = UnitWrapperReadOnly.GetDistance(pos, callerPos);

            if (distance >= 100)
            {
                if (distance >= 1000)
                {
                    distance = (long)distance/1000f;
                    return Localizer.Instance.Localize("forms-globalMap-goHomeButton-1000kilometers", Math.Round(distance, 1));
                }
                
                distance = Math.Floor(distance);
            }
            else
            {
                distance = (long)(distance * 10)/10d;
            }

            return Localizer.Instance.Localize("forms-globalMap-goHomeButton-kilometers", distance);
        }

        /// <summary>
        /// Any one of the six flags makes the map busy. This runs on every change of any of them,
        /// so GlobalMapBusy always reflects the latest combination.
        /// </summary>
        private void ActivityRunningPropertyChanged()
        {
            var commandRunning = (bool)Context.CommandExecuting
                || Sectors.ActivationRunning.Value
                || Raids.ActivationRunning.Value
                || Locations.ActivationRunning.Value
                || TowerLocations.ActivationRunning.Value
                || Units.ActivationRunning.Value;
            Context.GlobalMapBusy.Set(commandRunning);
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
        /// Redraws both rulers for the current map state without changing their scale.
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
    }
}
