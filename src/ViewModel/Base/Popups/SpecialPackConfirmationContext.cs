/*
 * Confirms buying inventory storage slots. Set copies the can-buy flag and the price from the
 * state. OnBuy opens a purchase confirmation popup with that price and an action that runs the
 * slot purchase command with the UI blocked, then closes this popup. GoTo opens the current user
 * info form instead.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Inventory.Commands;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Popups {
	public class SpecialPackConfirmationContext : PopupContext<SpecialPackConfirmationContext.State> {
		private Resources _price;

		public readonly BoolProperty CanBuy = new BoolProperty();

		protected override void Set() {
			// A null state leaves CanBuy and _price as they were.
			if (CurrentState == null) return;

			CanBuy.Set(CurrentState.CanBuySlot);
			_price = CurrentState.Price;
		}

		public void OnBuy() {
			var cmd = new BuyInventoryStorageSlotsCmd();
			System.Action action = cmd.BlockUi().Execute;
			AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, PurchaseConfirmationContext.State.MakePurchaseConfirmation(_price, action));

			OnClose();
		}

		public void GoTo() {
			AppViewModel.Forms.Open(FormType.CurrentUserInfoForm);

			OnClose();
		}

		public void OnClose() {
			Close(false);
		}

		public class State {
			public bool CanBuySlot;
			public Resources Price;
		}
	}
}
