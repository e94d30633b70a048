/*
 * Popup for discarding skill points with a black market item, either from stock or bought first.
 * Refresh reads the item's price and the owned count. OnUse discards at once, while OnBuyAndUse
 * asks for purchase confirmation and discards only after the buy command succeeds. The caller's
 * State supplies the points and an optional callback.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Skills.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Popups;
using System;
using System.Collections.Generic;
using AppViewModel = Assets.ViewModel.Base.AppViewModel;
namespace Assets.ViewModel.Nords.Popups
{
	internal class DiscardSkillPointsPopupContext : PopupContextRefreshable<DiscardSkillPointsPopupContext.State>
	{
		private const int ItemId = 1500;

		private Resources _price;

		public readonly BoolProperty IsBought = new BoolProperty();

		public readonly StringProperty AmountInStock = new StringProperty();

		public readonly LongProperty Price = new LongProperty();

		/// <summary>
		/// When the item has no price, Refresh returns early and leaves _price and the properties
		/// as they were.
		/// </summary>
		protected override void Refresh(UserReadContext user)
		{
			var item = StaticData.Current.BlackMarketData.GetType(ItemId);
			if (!item.HasPrice)
				return;

			_price = user.Shop.GetBlackMarketItemPrice(item);
			Price.Set((long)_price.GoldMoney);

			var amount = user.BlackMarket.GetItemsCount(item);
			AmountInStock.Set(amount);
			// IsBought is true as soon as at least one item is in stock.
			IsBought.Set(amount > 0);
		}

		private void ExecuteDiscarding()
		{
			// On success the caller's callback runs first, then the popup closes; on failure the
			// popup stays open.
			new DiscardPointsByItemCmd(CurrentState.PointsToDiscard).IfOk(cmd =>
			{
				if (CurrentState.Callback != null)
					CurrentState.Callback();
				Close(false);
			}).Execute();
		}

		public void OnUse()
		{
			ExecuteDiscarding();
		}

		public void OnBuyAndUse()
		{
			// Execute is passed as a delegate, not called, so the buy command runs only when the
			// purchase is confirmed, and its success then triggers the discard.
			AppViewModel.Alerts.Open(PopupType.PurchaseConfirmationPopup, PurchaseConfirmationContext.State.MakePurchaseConfirmation(_price, new BuyBlackMarketItemCmd(ItemId, false, 1).IfOk(cmd =>
			{
				ExecuteDiscarding();
			}).Execute, null));
		}

		public void OnClose()
		{
			Close(false);
		}

		public class State
		{
			/// <summary>
			/// Passed straight to DiscardPointsByItemCmd as the points to discard.
			/// </summary>
			public Dictionary<int, int> PointsToDiscard;

			public Action Callback;
		}
	}
}
