/*
 * Marks the raid location that the map is currently on during listed steps. RunImplementation
 * polls the locations controller for the view at MapView's current position, turns on its pointer,
 * and watches its destroyed flag to turn the pointer off. Disabling also turns the pointer off and
 * drops the handler. The step callback is never called.
 */
using System;
using System.Collections;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Controls.Wizard.Clients;
using Assets.Views.NGUI.Controls.MainScene.Map;
using Assets.Views.NGUI.Controls.MainScene.Map.Raids;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard.Helpers
{
	public class WizardLocationsHelper : WizardStepClient
	{
		public GlobalMapView MapView;
		public GlobalMapRaidLocationsController LocationsController;
		
		private GlobalMapRaidLocationView _target;
		
		protected void Awake()
		{
			// Both references are required, and a missing one fails in Awake rather than later
			// during the search.
			if (MapView == null)
				throw new Exception("WizardLocationsHelper.MapView required!");
			if (LocationsController == null)
				throw new Exception("WizardLocationsHelper.GlobalMapRaidLocationsController required!");
		}
		
		protected override void OnDisabled()
		{
			if (_target == null || _target.Context == null)
				return;
			
			_target.Context.IsDestroyed.OnChange -= SwitchAfterDestroing;
			_target.Context.TogglePointer(false);
		}
		
		protected override void RunImplementation(Action callback)
		{
			StartCoroutine(GetTargetWithDelay());
		}

		private IEnumerator GetTargetWithDelay()
		{
			if (!SingletonBehavior<WizardManager>.Instance.HasActiveWizard)
				yield break;

			// Makes up to 10 lookups half a second apart, so it gives up silently after about 5
			// seconds.
			for (int waitingLimit = 0; waitingLimit < 10; ++waitingLimit)
			{
				_target = LocationsController.FindView(l =>  l.Position.Value.Equals(MapView.Context.CurrentPosition.Value));
				if (_target == null)
					yield return new WaitForSeconds(.5f);
				else
					break;
			}
			 
			if (_target == null)
				yield break;
			
			_target.Context.TogglePointer(true);
			_target.Context.IsDestroyed.OnChange += SwitchAfterDestroing;
		}

		private void SwitchAfterDestroing()
		{
			if (_target ==  null || !_target.Context.IsDestroyed.Value)
				return;

			_target.Context.TogglePointer(false);
			_target.Context.IsDestroyed.OnChange -= SwitchAfterDestroing;
		}
	}
}
