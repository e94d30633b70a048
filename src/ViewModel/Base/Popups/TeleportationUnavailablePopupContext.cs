/*
 * Explains why a teleport cannot be used now, chosen by info type: a missing teleport item, a
 * cooldown on random or directed teleports, or the result of a random teleport. Set fills the
 * texts, then shows either the black market teleport product's name and price or a countdown. For
 * the cooldown types, Subscribe enables RefreshOnNormalized, which updates the countdown and
 * closes the popup when it runs out. Click opens the black market or returns to the map. BuyAndUse
 * buys a teleport and, once the purchase succeeds, teleports to the note's position.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Map.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.BlackMarket;

namespace Assets.ViewModel.Base.Popups {
	public class TeleportationUnavailablePopupContext : PopupContextRefreshable<TeleportationUnavailablePopupContext.State> {
		public class State {
			public TeleportInfoType InfoType;
			public UserNote Note;
		}

		public readonly IntProperty TeleportInfoTypeId = new IntProperty();
		public readonly StringProperty NewMapPos = new StringProperty();
		public readonly StringProperty InfoText = new StringProperty();
		public readonly StringProperty Timer = new StringProperty();
		public readonly StringProperty ButtonText = new StringProperty();
		public readonly StringProperty Caption = new StringProperty();
		public readonly ResourcesContext Resources = new ResourcesContext();

		public readonly StringProperty Name = new StringProperty();
		public readonly BoolProperty AvailablePurchasing = new BoolProperty();
		
		protected override void Set() {
			base.Set();
			if (CurrentState == null) return;
			TeleportInfoTypeId.Set((int) CurrentState.InfoType);
			InfoText.Set(TeleportHelper.GetTeleportItemPopupInfoText(CurrentState.InfoType));
			ButtonText.Set(TeleportHelper.GetTeleportItemPopupButtonText(CurrentState.InfoType));
			Caption.Set(TeleportHelper.GetTeleportItemPopupCaptionText(CurrentState.InfoType));

			switch (CurrentState.InfoType) {
				case TeleportInfoType.ItemInfo:
					BlackMarketItem product = StaticData.Current.BlackMarketData.GetType((int)BlackMarketItemId.SectorTeleport);
					if (product == null) {
						AvailablePurchasing.Set(false);
						// Without the product, purchasing is off, and Name and Resources keep
						// their previous values.
						return;
					}
					AvailablePurchasing.Set(product.HasPrice);
					Name.Set(product.Name);
					// The price kept in Resources is the one BuyAndUse later passes to the
					// confirmation popup.
					Resources.Set(product.GetPrice(), string.Empty);
					break;
				case TeleportInfoType.RandomTeleportTimeLimit:
				case TeleportInfoType.DirectedTeleportTimeLimit:
					using (var user = AppModel.ReadUser()) {
						SetTeleportationAvailabilityTimer(user);
					}
					break;
			}
		}

		protected override void Subscribe(UserReadContext user) {
			if (CurrentState == null) {
				return;
			}
			// Only the two cooldown types need a running countdown; the item and result types show
			// fixed text.
			if (CurrentState.InfoType == TeleportInfoType.RandomTeleportTimeLimit || CurrentState.InfoType == TeleportInfoType.DirectedTeleportTimeLimit) {
				Subscriber.EnableOnNormalized();
			}
		}

		protected override void RefreshOnNormalized(UserReadContext user) {
			SetTeleportationAvailabilityTimer(user);
		}

		private void SetTeleportationAvailabilityTimer(UserReadContext user) {
			var leftTime = TeleportHelper.GetTimeToNextTeleportation(user, CurrentState.InfoType);
			// A null or negative remaining time closes the popup; exactly zero still shows a
			// timer.
			if (leftTime == null || 0 > leftTime.Value.TotalSeconds) {
				ClosePopup();
				return;
			}
			Timer.Set(FormatHelper.GetDateTimeString(leftTime.Value, DateFormatModes.Full, false, false, false, false));
		}


		public void Click() {
			if (CurrentState == null) {
				return;
			}
			// The cooldown types only close the popup here.
			switch (CurrentState.InfoType) {
				case TeleportInfoType.ItemInfo:
					AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketBaseContext.State(Categories.Teleports));
					break;
				case TeleportInfoType.RandomTeleportResultInfo:
					AppViewModel.Forms.Close();
					AppViewModel.MainScene.OpenMap();
					break;
			}
			ClosePopup();
		}

		/// <summary>
		/// Runs only when the purchase command succeeds, through IfOk. The cmd argument is not
		/// used; the teleport goes to the note's id and map position.
		/// </summary>
		private void UseTeleport(Model.Base.Network.GameServer.IGameCmd cmd) {
			var useCmd = new TeleportCmd(CurrentState.Note.Id, CurrentState.Note.MapPos);
			useCmd.Execute();
		}

		public void BuyAndUse() {
			// A note with a position is required because UseTeleport reads both after the
			// purchase.
			if (CurrentState.Note == null || CurrentState.Note.MapPos == null) {
				return;
			}

			ClosePopup();

			var cmd = new BuyBlackMarketItemCmd((int)BlackMarketItemId.SectorTeleport, false, 1);
			// The buy-then-teleport action goes to the confirmation popup, together with the price
			// shown in Resources.
			AppViewModel.Alerts.Open(PopupType.PurchaseConfirmationPopup, PurchaseConfirmationContext.State.MakePurchaseConfirmation(Resources.Resources, cmd.IfOk(UseTeleport).Execute));
		}

		public override void ClosePopup() {
			Close(true);
		}
	}
}
