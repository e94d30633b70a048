/*
 * Drives one construction-block offer in the black market, showing its title, stock, price slider
 * and buy or use controls. Set and SetParameters decide visibility from how many blocks can still
 * be bought and from the user's gold. The slider feeds _selectedAmount and the shown price, and
 * BuyItem uses that amount for a confirmation popup whose callback sends the purchase command.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems
{
	public class BlackMarketConstructionItemContext : BlackMarketItemBaseContext
	{
		#region Variables

		/// <summary>
		/// Quantity picked on the slider; 0 means nothing has been picked yet and is treated as 1
		/// when pricing or buying.
		/// </summary>
		protected int _selectedAmount;

		public readonly SliderControlContext Slider = new SliderControlContext();
		public readonly StringProperty ResourceKitTitle = new StringProperty();
		public readonly BoolProperty SliderVisibility = new BoolProperty();
		public readonly BoolProperty ShowUseButton = new BoolProperty();		

		#endregion Variables

		#region Constructors

		public BlackMarketConstructionItemContext()
		{
			// empty
		}

		public override void Set(Parameters value)
		{
			base.Set(value);
			ResourceKitTitle.Set(BaseItem.Name);
			_selectedAmount = 0;

			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				// The slider needs more than one block still buyable, while the use button needs
				// only one; with exactly 1 available, the use button can show but the slider
				// cannot.
				bool isItemBuyAvailable = StaticData.Current.GetAvailableForBuyingConstructionBlocksQuantity(user) > 1;
				ShowUseButton.Set(value.IsOwnItem && StaticData.Current.GetAvailableForBuyingConstructionBlocksQuantity(user) > 0);

				Slider.Set(user, BaseItemPrice, SliderSelectableType.ConstructionBlock);
				SliderVisibility.Set(isItemBuyAvailable && !value.IsOwnItem && 
				                     IsEnoughGoldMone(value.Item.GetPrice(user).GoldMoney, user.RawGameData.Account.Resources.GoldMoney));
			}
		}

		protected override void Subscribe(UserReadContext user)
		{
			Slider.OnSelectedValueChanged += OnSelectionChanged;
			Subscriber.Enable(user.BlackMarket.ItemsChanged);
		}

		protected virtual void SetParameters(UserReadContext user)
		{
			ResourceKitTitle.Set(BaseItem.Name);
            // Without construction points data, only the title is updated, and storage and slider
            // visibility keep their previous values.
            if (BaseItem.ConstructionPointsData == null)
                return;

			StorageVisibility.Set(user.Invitation.ConstructionBlocks > 0 && !IsOwnItem.Value);
			bool isItemBuyAvailable = StaticData.Current.GetAvailableForBuyingConstructionBlocksQuantity(user) > 1;

			SliderVisibility.Set(isItemBuyAvailable && !IsOwnItem.Value &&
			                     IsEnoughGoldMone(BaseItem.GetPrice(user).GoldMoney, user.RawGameData.Account.Resources.GoldMoney));
		}

		protected override void Refresh(UserReadContext user)
		{
			// Own items show their own count, while shop items show the blocks the user already
			// holds in storage.
			SetAmount(IsOwnItem ? Count : user.Invitation.ConstructionBlocks);
			SetParameters(user);
		}

		private void OnSelectionChanged(int itemsAmount)
		{
			// Zero or negative values map to 1. The price scales with the amount, so 3 selected
			// gives Resources.Scale(BaseItemPrice, 3).
			_selectedAmount = itemsAmount > 0 ? itemsAmount : 1;
			ItemPrice.Set(Resources.Scale(BaseItemPrice, _selectedAmount), IsOwnItem.Value);
		}

		private bool IsEnoughGoldMone(double itemPrice, double userGoldMoney)
		{
			// The truncated ratio must exceed 1, meaning gold for at least two units: 250 gold at
			// price 100 gives 2 and passes, while 199 gives 1 and fails.
			return (int) (userGoldMoney/itemPrice) > 1;
		}

		protected override void BuyItem()
		{
			if (BaseItem == null)
				return;

			// Capturing count here fixes the quantity that the confirmation shows and Buy sends,
			// even if the slider moves while the popup is open.
			int count = _selectedAmount > 0 ? _selectedAmount : 1;
			AppViewModel.Alerts.Open(PopupType.PurchaseConfirmationPopup,
				PurchaseConfirmationContext.State.MakePurchaseConfirmation(Resources.Scale(BaseItemPrice, count), () => Buy(count)));
		}

		private void Buy(int count)
		{
			// On success, the context is marked dirty and the slider is reset from a fresh user
			// read.
			new BuyBlackMarketItemCmd(BaseItem.Id, true, count).IfOk(cmd =>
				{
					MarkAsDirty();
					using (var user = AppModel.ReadUser())
						Slider.Reset(user);
				}).Execute();		
		}

		protected override void UseItem()
		{
			new ActivateBlackMarketItemCmd(BaseItem.Id).Execute();
		}

		#endregion Constructors
	}
}
