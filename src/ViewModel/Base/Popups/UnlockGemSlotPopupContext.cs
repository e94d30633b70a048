/*
 * Drives the popup for unlocking a gem slot whose id comes from the popup state. OnEnabled checks
 * whether the user already owns a slot-activator item. If so, it only sets SlotKeyState to
 * KeyExist; otherwise it also loads the activator's price and name for display. BuyAndUse opens a
 * purchase confirmation that buys one activator and, on success, calls Use, which sends the
 * slot-unlock command for the stored slot id.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Gems.Commands;
using Assets.Model.Base.Gameplay.Shop;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Popups
{
	public class UnlockGemSlotPopupContext : PopupContext<UnlockGemSlotPopupContext.State>
	{
		/// <summary>
		/// Written into SlotKeyState as ints, so KeyDoesNotExist is 0 and KeyExist is 1.
		/// </summary>
		public enum KeyState
		{
			KeyDoesNotExist,
			KeyExist
		}

		public readonly IntProperty SlotKeyState = new IntProperty();
		public readonly ResourcesContext Resources = new ResourcesContext();
		public readonly StringProperty Name = new StringProperty();
		private int _slotId;

		public UnlockGemSlotPopupContext()
		{
		}

		protected override void Set()
		{
			_slotId = CurrentState.SlotId;
		}

		protected override void OnEnabled()
		{
			var blackMarketItem = StaticData.Current.BlackMarketData.GetType((int)BlackMarketItemId.SlotActivator); 
			UserBlackMarketItem key;
			Resources resources;
			// The key lookup and the price lookup both happen inside this using block, so the user
			// read context is released right after.
			using (var user = AppModel.ReadUser())
			{
				key = user.BlackMarket.BoughtItems.FirstOrDefault(i => i.TypeId == BlackMarketItemId.SlotActivator);
				resources = user.Shop.GetBlackMarketItemPrice(blackMarketItem);
			}

			SlotKeyState.Set(key == null ? (int)KeyState.KeyDoesNotExist : (int)KeyState.KeyExist);

			// When a key is owned, Resources and Name are left unset because no purchase is shown.
			if (key != null)
				return;

			Resources.Set(resources, string.Empty);
			Name.Set(blackMarketItem.Name);
			SlotKeyState.Set((int)KeyState.KeyDoesNotExist);
		}

		public void BuyAndUse()
		{
			// This popup closes at once, and the purchase and Use run later from the confirmation
			// callback.
			AppViewModel.Alerts.Open(PopupType.PurchaseConfirmationPopup, 
				PurchaseConfirmationContext.State.MakePurchaseConfirmation(Resources.Resources, () =>
				{
					new BuyBlackMarketItemCmd((int)BlackMarketItemId.SlotActivator, false)
						.IfOk(cmd => Use())
						.Execute();
				}));
			ClosePopup();
		}

		public void Use()
		{
			// ClosePopup is attached both to IfOk and to IfFinished, so the popup also closes when
			// the command finishes without success.
			new BuyGemSlotCmd(_slotId)
				.IfOk(cmd => ClosePopup())
				.IfFinished(cmd => ClosePopup())
				.Execute();
		}

		public override void ClosePopup()
		{
			Close(true);
		}

		public class State
		{
			public int SlotId;
		}
	}
}
