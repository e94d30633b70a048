/*
 * Turns a CameraZoom script off while the map position input is shown, provided DisableCase is
 * MapPosInputShown. Awake subscribes to the change event of the IsShowMapPosInput value, and
 * OnDestroy unsubscribes only when the main scene is initialized. Both OnEnable and each change
 * re-evaluate the case.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Cameras
{
	public class ZoomDisabler : MonoBehaviour
	{
		public enum DisableCases
		{
			None,
			MapPosInputShown
		}

		public CameraZoom ZoomScript;

		public DisableCases DisableCase;

		protected void Awake()
		{
			if (DisableCase == DisableCases.MapPosInputShown)
			{
				AppViewModel.MainScene.Context.GlobalMap.MapPosInputContext.IsShowMapPosInput.OnChange += OnMapPosInputChange;
			}
		}

		protected void OnDestroy()
		{
			if (AppViewModel.MainScene.IsInitialized)
			{
				AppViewModel.MainScene.Context.GlobalMap.MapPosInputContext.IsShowMapPosInput.OnChange -= OnMapPosInputChange;
			}
		}

		protected void OnEnable()
		{
			CheckDisableCase();
		}

		private void CheckDisableCase()
		{
			if (DisableCase == DisableCases.None)
			{
				return;
			}

			if (ZoomScript == null)
			{
				return;
			}

			bool disable = false;

			switch (DisableCase)
			{
				case DisableCases.MapPosInputShown:
					// IsShowMapPosInput is read here as a bool. With any other case, disable stays
					// false and zoom is enabled.
					disable = AppViewModel.MainScene.Context.GlobalMap.MapPosInputContext.IsShowMapPosInput;
					break;
			}

			// Also re-enables zoom once the input is hidden.
			ZoomScript.enabled = !disable;
		}

		private void OnMapPosInputChange()
		{
			CheckDisableCase();
		}
	}
}
