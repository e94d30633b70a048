/*
 * Popup view bound to ChooseFacebookAccountPopupContext; its only addition is reporting
 * PopupType.ChooseFacebookAccountPopup to the base Popup.
 */
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Network.HttpServer.Utils;
using Assets.ViewModel.Base;
using Assets.ViewModel.Nords.Popups;
using Assets.Views.Base.Common;
using Assets.Views.Base.Common.Cameras;
using UnityEngine;

namespace Assets.Views.Nords.Popups
{
	public class ChooseFacebookAccountPopup : Popup<ChooseFacebookAccountPopupContext>
	{
		public override PopupType Type
		{
			get { return PopupType.ChooseFacebookAccountPopup; }
		}
	}
}
