/*
 * Lets the user pick an avatar and apply it with a black-market change item. SelectAvatarContext
 * builds one item per static avatar entry, compares the selection with the user's current avatar,
 * and shows the change item's price and stock. SelectAvatarFormContext wraps it as a form with a
 * title. A selection flows from an item's OnClick through its callback into AvatarChanged, and
 * OnUseItem sends the change as a command.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.SectorScene;
using Assets.Model.Base.Gameplay.Shop.BlackMarket;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.SelectAvatar
{
	/// <summary>
	/// Окно выбора аватарки используется как форма и в качестве подкомпонента на фрме менеджера
	/// </summary>
	public class SelectAvatarContext : RefreshableContext
	{
		private const int AvatarChangeItemTypeId = 901;

		/// <summary>
		/// _selectedIndex is the user's pick; _userAvatarIndex is the avatar the user has now, or
		/// -1 when there is none.
		/// </summary>
		private int _selectedIndex;
		private int _userAvatarIndex;

		/// <summary>
		/// Chooses between the localized in-stock text and the bare count.
		/// </summary>
		protected bool IsForm;
		
		public readonly Collection<SelectAvatarItemContext> Avatars = new Collection<SelectAvatarItemContext>();

		public readonly BoolProperty IsBought = new BoolProperty();
		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty AmountInStock = new StringProperty();
		public readonly LongProperty Price = new LongProperty();

		protected override void Initialize(UserReadContext user)
		{
			IsForm = true;
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Sector.OnUserInfoChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			if (!AppModel.IsActive)
				throw new InvalidOperationException("Cannot init SelectAvatar without StaticData");

			SetChangeAvatarItemData(user);
			SetAvatars();
			int index;
			// An empty or non-numeric avatar string counts as no avatar, index -1, which leaves
			// every item unselected.
			if (String.IsNullOrEmpty(user.Sector.Avatar) || !int.TryParse(user.Sector.Avatar, out index))
				index = -1;
			_userAvatarIndex = index;
			AvatarChanged(index);
		}

		protected virtual void SetAvatars()
		{
			Avatars.Set(GetAvatars());
		}

		private IEnumerable<SelectAvatarItemContext> GetAvatars()
		{
			for (int i = 0; i < StaticData.Current.AvatarInfosData.Count; i++)
			{
				var item = new SelectAvatarItemContext();
				// Each item gets the entry's own Index, not the loop counter, and selection is
				// compared against that Index.
				item.Set(StaticData.Current.AvatarInfosData[i].Index, false, AvatarChanged);
				yield return item;
			}
		}

		protected void AvatarChanged(int index)
		{
			foreach (SelectAvatarItemContext context in Avatars)
			{
				// Only the item whose Index matches is selected; -1 deselects all of them.
				context.ItemSelected.Set(index == context.Index);
			}
			_selectedIndex = index;
		}

		private void SetChangeAvatarItemData(UserReadContext user)
		{
			var changeAvatarItem = StaticData.Current.BlackMarketData.GetType(AvatarChangeItemTypeId);

			// Запуск без статтаблиц.
			if (changeAvatarItem == null)
				return;

			Price.Set((long)changeAvatarItem.GetPrice(user).GoldMoney);
			Name.Set(changeAvatarItem.Name);

			var itemsCount = user.BlackMarket.GetItemsCount(changeAvatarItem);

			if (IsForm)
				AmountInStock.SetLocalizedValue("forms-blackMarket-items-inStock", itemsCount);
			else
				AmountInStock.Set(itemsCount);

			// IsBought means the user already holds at least one change item, so using it needs no
			// payment.
			IsBought.Set(itemsCount > 0);
		}
		
		public void OnUseItem()
		{
			if (!AppModel.IsActive)
				return;

			// Choosing the current avatar, or choosing nothing when no avatar is set, only shows a
			// message.
			if (_selectedIndex == _userAvatarIndex)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize(_selectedIndex == -1 ? "popup-selectAvatar-avatarNotSelected" : "popup-selectAvatar-avatarIsAlreadyUsed"), DialogResult.Ok, true);
				return;
			}

			var changeAvatarItem = StaticData.Current.BlackMarketData.GetType(AvatarChangeItemTypeId);

			if (changeAvatarItem == null)
				return;

			// When no item is held, the price must pass the mini-bank check before the command is
			// sent.
			if (!IsBought && !MiniBankHelper.CheckAndOpen(changeAvatarItem.GetPrice()))
				return;

			// The index is sent as an invariant-culture string, and the flag asks to buy the item
			// when none is held.
			var cmd = new SetAvatarCmd(_selectedIndex.ToString(CultureInfo.InvariantCulture), !IsBought);
			cmd.IfStarting(cmd1 =>
			{
				// The context is marked dirty when the command starts; on success the app returns
				// to the previous form and shows a confirmation.
				MarkAsDirty();
			}).IfOk(cmd1 =>
			{
				// Close main dialog
				AppViewModel.Forms.OpenPrevious();

				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-changeAvatar-ok"), DialogResult.Ok, true);
			}).Execute();
		}

		public void OnBuyButtonClick()
		{
			OnUseItem();
		}
	}

	/// <summary>
	/// A form wrapper that sets the title and refuses to refresh while the app model is inactive;
	/// the avatar logic lives in Context.
	/// </summary>
	public class SelectAvatarFormContext : FormContext
	{
		public readonly SelectAvatarContext Context = new SelectAvatarContext();

		protected override void Initialize(UserReadContext user)
		{
			TitleText.SetLocalizedValue("forms-selectAvatar-title");
		}

		protected override void Refresh(UserReadContext user)
		{
			if (!AppModel.IsActive)
				throw new InvalidOperationException("Cannot init SelectAvatar without StaticData");
		}
	}

	public class SelectAvatarItemContext : SimpleContext
	{
		protected Action<int> _onClick;
		
		
		public readonly BoolProperty ItemSelected = new BoolProperty();
		public readonly IntProperty SpriteIndex = new IntProperty();
		
		public int Index { get; private set; }

		/// <summary>
		/// The callback is kept for OnClick, which passes this item's Index back to it; with no
		/// callback, clicks do nothing.
		/// </summary>
		public void Set(int avatarIndex, bool selected, Action<int> callback)
		{
			_onClick = callback;
			ItemSelected.Set(selected);
			SpriteIndex.Set(avatarIndex);
			Index = avatarIndex;
		}

		public void OnClick()
		{
			if (_onClick != null)
				_onClick(Index);
		}
	}
}
