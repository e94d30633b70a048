/*
 * Builds the list of black-market items offered for unlocking daily quests, starting from the item
 * id in the popup state. Set copies that id, Subscribe triggers a refresh whenever the user's
 * black-market items change, and Refresh rebuilds Items from GetItems and marks the final entry as
 * last. When the item's daily-quest kind is VIP, a second item id is also checked, and it is
 * either merged into the first entry's count or shown as an entry of its own.
 */
using System.Collections.Generic;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.DailyQuests;

namespace Assets.ViewModel.Base.Popups
{
	public class UnlockDailyQuestsContext : PopupContextRefreshable<UnlockDailyQuestsContext.State>
	{
		/// <summary>
		/// Copied from state in Set and read by GetItems on every refresh, so Set must run before
		/// the first Refresh.
		/// </summary>
		protected int _blackMarketItemId;
		public readonly Collection<ResetDailyItemContext> Items = new Collection<ResetDailyItemContext>();

		public UnlockDailyQuestsContext()
		{
		}

		protected override void Set()
		{
			_blackMarketItemId = CurrentState.BlackMarketItemId;
		}

		protected override void Subscribe (Model.Base.Gameplay.UserReadContext user)
		{
			Subscriber.Enable(user.BlackMarket.ItemsChanged);
		}

		protected override void Refresh(Model.Base.Gameplay.UserReadContext user)
		{
			CollectionUtils.Set(Items, GetItems(user));
			// Only the final element gets SetIsLast(true); with two items, index 0 gets false and
			// index 1 gets true.
			for (var i = 0; i < Items.Count; i++)
				Items[i].SetIsLast(i == Items.Count - 1);
		}

		public override void ClosePopup()
		{
			Close(true);
		}
			
		private IEnumerable<BlackMarketItemBaseContext.Parameters> GetItems(Model.Base.Gameplay.UserReadContext user)
		{
			var item = Model.Base.Gameplay.Static.StaticData.Current.BlackMarketData.GetType(_blackMarketItemId);
			// The first entry is always the requested item with the user's owned count, even when
			// that count is zero; applying it closes this popup.
			var result = new List<BlackMarketItemBaseContext.Parameters>{new BlackMarketItemBaseContext.Parameters(user.BlackMarket.GetItemsCount(_blackMarketItemId)){UserItemId = _blackMarketItemId, Item = Model.Base.Gameplay.Static.StaticData.Current.BlackMarketData.GetType(_blackMarketItemId), ApplyCallback = () => AppViewModel.Popups.Close(PopupType.UnlockDailyQuestsPopup)}};
			// Non-VIP kinds end here with a single entry.
			if (item.ResetDaily.DailyQuestKind != DailyQuestKind.Vip)
				return result;
			// Any id other than 10054 maps to 10054, and 10054 maps to 10004, so the alternative
			// id always differs from the requested one.
			var alternativeId = (BlackMarketItemId)(_blackMarketItemId != 10054 ? 10054 : 10004);
			var alternative = Model.Base.Gameplay.Static.StaticData.Current.BlackMarketData.GetType((int)alternativeId);
			if (alternative == null)
				return result;
			var alternativeCount = user.BlackMarket.GetItemsCount(alternative.Id);
			// If either count is zero, the alternative gets its own row, so counts 0 and 3 give
			// two entries; otherwise the counts merge, so 2 and 3 give one entry with count 5. The
			// alternative's callback uses CloseSync rather than Close.
			if (result[0].Count == 0 || alternativeCount == 0)
				result.Add(new BlackMarketItemBaseContext.Parameters(alternativeCount){UserItemId = alternative.Id, Item = alternative, ApplyCallback = () => AppViewModel.Popups.CloseSync(PopupType.UnlockDailyQuestsPopup)});
			else
				result[0].Count += alternativeCount; 
			return result;
		}

		public class State
		{
			public int BlackMarketItemId;
		}
	}
}
