/*
 * Shows the contents of a bluelight bonus pack, in one of two modes chosen by State. In the first
 * mode, the user can open a pack just obtained from the bluelight event. In the second, the popup
 * only displays a pack picked in the black market. Refresh resolves the pack from static data and
 * removes the matching bonus from the event state with RemoveBlueLightBonusCmd. It also fills the
 * prize list and records the bought item id and bonus id that OnOpenChest later activates. Both
 * close paths report through State.CloseCallback whether the user went on to the black market.
 */
using System.Linq;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Bluelight.Commands;
using Assets.Model.Base.Gameplay.Bluelight.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.MyItems;
using Assets.ViewModel.Base.Forms.Questinfo;

namespace Assets.ViewModel.Base.Popups
{
public class BlueLightPopupContext : PopupContextRefreshable<BlueLightPopupContext.State>
{
	public readonly Collection<TrophyItemRegularContext> Content = new Collection<TrophyItemRegularContext>();
	public readonly BoolProperty Opened = new BoolProperty();
	public readonly BoolProperty ShowOpenButton = new BoolProperty();
	public readonly BoolProperty ShowBlackMarketButton = new BoolProperty();
	public readonly IntProperty ChestType = new IntProperty();
	public readonly StringProperty Name = new StringProperty();
	public readonly StringProperty ButtonText = new StringProperty();

	private long? _stateId;
	private long? _itemId;
	private BlackMarketItemId _bonusId;
	private bool _openingInProgress;

	protected override void Refresh(UserReadContext user)
	{
		ShowOpenButton.Set(!CurrentState.FromBlackMarket);
		ButtonText.Set(Localizer.Instance.Localize(CurrentState.FromBlackMarket ? "global-app_ok" : "global-app_cancel"));
		BlackMarketItem item;
		var state = user.Bluelight.States.FirstOrDefault();
		if (!CurrentState.FromBlackMarket)
		{
			// Outside the black-market mode there is nothing to show unless the first bluelight
			// state holds at least one obtained bonus, and only the first bonus is used.
			if (state == null || state.ObtainedBonusIds.Count == 0)
			{
				return;
			}
			_stateId = state.EventId;
			_bonusId = state.ObtainedBonusIds[0];
			_itemId = null;
			// The bought item whose type matches the bonus becomes the one OnOpenChest activates;
			// if none is bought, _itemId stays null and opening does nothing.
			var userItem = user.BlackMarket.BoughtItems.FirstOrDefault(i => i.TypeId == _bonusId);
			if (userItem != null)
			{
				_itemId = userItem.Id;
			}
			// Static data is read before the bonus is removed from the event state by the command
			// below.
			item = StaticData.Current.BlackMarketData.GetType((int)state.ObtainedBonusIds[0]);
			(new RemoveBlueLightBonusCmd(_stateId.Value, _bonusId)).Execute();
		}
		else
		{
			Opened.Set(true);
			// From the black market the pack is shown already opened, and the bonus is removed
			// from the event state only when it is among the obtained ids.
			if (state != null && state.ObtainedBonusIds != null && state.ObtainedBonusIds.Contains((BlackMarketItemId)CurrentState.BlackMarketItemId))
			{
				(new RemoveBlueLightBonusCmd(state.EventId, (BlackMarketItemId)CurrentState.BlackMarketItemId)).Execute();
			}
			item = StaticData.Current.BlackMarketData.GetType(CurrentState.BlackMarketItemId);
		}
		// With no item, bonus data or prize, the name, chest type and content stay as they were.
		if (item == null || item.BluelightBonusData == null || item.BluelightBonusData.Prize == null)
		{
			return;
		}
		// ChestType is the offset from the first bonus pack id, so BluelightBonusPack1 maps to 0,
		// the next id to 1, and so on.
		ChestType.Set(item.Id - (int)BlackMarketItemId.BluelightBonusPack1);
		Name.Set(item.Name);
		Content.Set(user, TrophiesHelper.GetTrophyItemContexts(user, item.BluelightBonusData.Prize));
	}

	/// <summary>
	/// Reports false through CloseCallback, meaning the black market was not chosen.
	/// </summary>
	public void OnClose()
	{
		Close(true);
		if (CurrentState != null && CurrentState.CloseCallback != null)
		{
			CurrentState.CloseCallback(false);
		}
	}

	public void OnOpenChest()
	{
		// Skips when Refresh found no bought item or an activation is still pending.
		if(_itemId == null || _openingInProgress)
		{
			return;
		}
		// The flag is cleared in IfFinished, so it resets whether activation succeeds or fails;
		// only success switches the view to opened with the black-market button.
		_openingInProgress = true;
		(new ActivateBlackMarketItemCmd(_itemId, (int)_bonusId, false)).IfOk(cmd =>
		{
			Opened.Set(true);
			ShowBlackMarketButton.Set(true);
			ShowOpenButton.Set(false);
		}).IfFinished(cmd => _openingInProgress = false).Execute();
	}

	/// <summary>
	/// Reports true to the caller, then opens the my-items form on the misc items category.
	/// </summary>
	public void OnOpenBlackmarket()
	{
		Close(true);
		if (CurrentState != null && CurrentState.CloseCallback != null)
		{
			CurrentState.CloseCallback(true);
		}
		AppViewModel.Forms.Open(FormType.MyItemsForm, new MyItemsBaseContext.State { Category = Categories.MiscItems});
	}

	public class State
	{
		public bool FromBlackMarket;
		public int BlackMarketItemId;
		public System.Action<bool> CloseCallback;
	}
}
}
