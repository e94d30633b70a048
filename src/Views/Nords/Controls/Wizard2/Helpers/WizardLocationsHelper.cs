/*
 * Points at the raid location the global map is currently positioned on during a wizard step. When
 * the step runs and a wizard is active, it waits half a second, finds the location view whose
 * position equals the map's current position, shows its pointer and watches its IsDestroyed flag.
 * The pointer is hidden when the location is destroyed, when the map starts being dragged, or when
 * this component is disabled.
 */
using System;
using System.Collections;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.Base.Common.Misc;
using Assets.Views.NGUI.Controls.MainScene.Map;
using Assets.Views.NGUI.Controls.MainScene.Map.Raids;
using Assets.Views.Nords.Controls.Wizard2.Clients;
using UnityEngine;

namespace Assets.Views.Nords.Controls.Wizard2.Helpers
{
    public class WizardLocationsHelper : WizardStepClient
    {
        public GlobalMapView MapView;
        public GlobalMapRaidLocationsController LocationsController;

        /// <summary>
        /// Location found by the last run; it is kept after hiding, so later drags and disables act
        /// on it again.
        /// </summary>
        private GlobalMapRaidLocationView _target;

        protected void Awake()
        {
            if (MapView == null)
                throw new Exception("WizardLocationsHelper.MapView required!");

            if (LocationsController == null)
                throw new Exception("WizardLocationsHelper.GlobalMapRaidLocationsController required!");
        }

        protected override void OnEnabled()
        {
            base.OnEnabled();
            MapView.Controller.DragStarted += HandleMapDrag;
        }

        private void HandleMapDrag()
        {
            if (_target == null || _target.Context == null)
                return;

            _target.Context.TogglePointer(false);
        }

        protected override void OnDisabled()
        {
            MapView.Controller.DragStarted -= HandleMapDrag;

            if (_target != null && _target.Context != null)
            {
                _target.Context.IsDestroyed.OnChange -= SwitchAfterDestroing;
                _target.Context.TogglePointer(false);
            }
        }

        protected override void RunImplementation(Action callback)
        {
            StartCoroutine(GetTargetWithDelay());
        }

        private IEnumerator GetTargetWithDelay()
        {
            // With no active wizard, nothing is searched and no pointer appears.
            if (SingletonBehavior<WizardManager2>.Instance.HasActiveWizard == false)
                yield break;

            yield return new WaitForSeconds(0.5f);

            // The first view whose position equals the map's current position is taken; if none is
            // found, nothing is pointed at.
            _target = LocationsController.FindView(position =>
            {
                return position.Position.Value.Equals(MapView.Context.CurrentPosition.Value);
            });

            if (_target == null)
                yield break;

            _target.Context.TogglePointer(true);
            _target.Context.IsDestroyed.OnChange += SwitchAfterDestroing;
        }

        private void SwitchAfterDestroing()
        {
            // IsDestroyed may change either way; only a change to true hides the pointer and ends
            // the watch.
            if (_target == null || _target.Context.IsDestroyed.Value == false)
                return;

            _target.Context.TogglePointer(false);
            _target.Context.IsDestroyed.OnChange -= SwitchAfterDestroing;
        }
    }
}
