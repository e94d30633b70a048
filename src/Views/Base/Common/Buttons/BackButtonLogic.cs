/*
 * Each frame, checks whether Escape or Menu was pressed that frame and opens a localized Yes/No
 * confirmation; answering Yes quits the application.
 */
using Assets.Model.Base.Common.Localization;
using Assets.ViewModel.Base;
using UnityEngine;

namespace Assets.Views.Base.Common.Buttons
{
	public class BackButtonLogic : MonoBehaviour
	{
		protected void Update()
		{
			if (!Input.GetKeyDown(KeyCode.Escape) && !Input.GetKeyDown(KeyCode.Menu))
				return;

			AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-exitGameConfirmation"), Assets.ViewModel.Base.Popups.DialogResult.Yes | Assets.ViewModel.Base.Popups.DialogResult.No, true, result =>
			{
				if (result == Assets.ViewModel.Base.Popups.DialogResult.Yes)
					Application.Quit();
			}, null, null);
		}
	}
}
