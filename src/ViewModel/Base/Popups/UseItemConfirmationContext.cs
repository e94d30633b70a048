/*
 * Drives a confirmation popup, closed by a timer, for using one black-market item. Set copies the
 * caller's action and the item id from state, then reads the user once to build the item's trophy
 * display, its price and whether the user holds any. Use runs the stored action directly.
 * BuyAndUse opens a purchase confirmation that buys one item and runs the same action on success,
 * passing this popup's deadline along. Both paths close this popup right away.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.Questinfo;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;

namespace Assets.ViewModel.Base.Popups
{
	public class UseItemConfirmationContext : CloseByTimerPopupContext<UseItemConfirmationContext.State>
	{
		/// <summary>
		/// Supplied by the caller through State; it is run either directly by Use or after a
		/// successful purchase in BuyAndUse.
		/// </summary>
		private Action _useItemAction;
		private int _blackMarketItemId;
		public readonly StringProperty HeaderText = new StringProperty();
		public readonly StringProperty DescriptionText = new StringProperty();
		public readonly TrophyItemRegularContext ItemContext = new TrophyItemRegularContext();
		public readonly ResourcesContext ItemPrice = new ResourcesContext();
		public readonly BoolProperty IsItemAvailable = new BoolProperty();

		public UseItemConfirmationContext()
		{
		}

		protected override void Set()
		{
			_useItemAction = CurrentState.UseItemAction;
			_blackMarketItemId = CurrentState.BlackMarketItemId;
			// All user-derived values are computed inside this one read scope before it is
			// disposed.
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				var count = user.BlackMarket.GetItemsCount(CurrentState.BlackMarketItemId);
				var blackMarketItem = StaticData.Current.BlackMarketData.GetType(_blackMarketItemId);
				// Only the first trophy context produced for the item is shown.
				var parameters = TrophiesHelper.GetTrophiesContexts(blackMarketItem, user, count, null, default(TrophiesHelper.MakerParams)).FirstOrDefault();
				// The price is computed even when the user already holds the item, so it is ready
				// if BuyAndUse is chosen.
				var resources = user.Shop.GetBlackMarketItemPrice(blackMarketItem);
				var isAvailable = user.BlackMarket.HasItems(_blackMarketItemId);
				ItemContext.Set(user, parameters);
				ItemPrice.Set(resources, string.Empty);
				IsItemAvailable.Set(isAvailable);
			}

			HeaderText.Set(CurrentState.Header);
			DescriptionText.Set(CurrentState.Description);
		}

		public void BuyAndUse()
		{
			// The state's Deadline is forwarded so the purchase confirmation carries the same time
			// limit as this popup.
			var state = PurchaseConfirmationContext.State.MakePurchaseConfirmation(ItemPrice.Resources, () =>
			{
				new Model.Base.Gameplay.Shop.BlackMarket.Commands.BuyBlackMarketItemCmd(_blackMarketItemId, false)
					.IfOk(_useItemAction)
					.Execute();
			}, CurrentState.Deadline);
			AppViewModel.Alerts.Open(PopupType.PurchaseConfirmationPopup, state);
			ClosePopup();
		}

		public void Use()
		{
			// Runs the caller's action with no purchase, so UseItemAction must be set in the
			// state.
			_useItemAction();
			ClosePopup();
		}

		public override void ClosePopup()
		{
			Close(true);
		}

		/// <summary>
		/// Implements IDeadlineState so that Deadline is available through that interface.
		/// </summary>
		public class State : IDeadlineState
		{
			public int BlackMarketItemId;
			public string Header;
			public string Description;
			public Action UseItemAction;
			public DateTime? Deadline { get; set; }
		}
	}
}
