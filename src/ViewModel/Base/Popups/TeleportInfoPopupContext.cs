/*
 * Has no state to show. OnMove closes this popup, closes the open form, and then opens the main
 * scene map.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Contextes;

namespace Assets.ViewModel.Base.Popups {
	public class TeleportInfoPopupContext : PopupContext<TeleportInfoPopupContext> {
		
		protected override void Set() {}

		public void OnMove() {
			ClosePopup();

			AppViewModel.Forms.Close();
			AppViewModel.MainScene.OpenMap();
		}

		public override void ClosePopup() {
			Close(true);
		}
	}
}
