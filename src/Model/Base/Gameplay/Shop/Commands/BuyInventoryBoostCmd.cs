/*
 * Speeds up an inventory item that is being produced, either finishing it at once for resources or
 * moving its timeline earlier with a black market item. The constructor rejects references to
 * anything that is not an inventory item. PreEdit saves the start and finish times before changing
 * them, and Undo writes both back.
 */
using System;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
	public class BuyInventoryBoostCmd : BuyBoostCmd
	{
		private UserRef<SceneObject> _inventoryItem;

		private DateTime _prevFinishTime;
		private DateTime _prevStartTime;

		public BuyInventoryBoostCmd(UserRef<SceneObject> inventoryItem, int? blackMarketItemId = null) : base(blackMarketItemId)
		{
			_inventoryItem = inventoryItem;

			using (UserReadContext context = AppModel.ReadUserOrUseCurrent())
			{
				SceneObject so = _inventoryItem.Get(context);
				if (!so.IsInventoryItem)
					throw new ArgumentException("inventoryItem");
			}
		}

		protected override void FillInput(UserReadContext user, Input input)
		{
			SceneObject so = _inventoryItem.Get(user);

			input.TypeId = BoostTypeId.InstantInventoryItem;
			input.ObjectId = so.Id;
		}

		protected override void Validate(UserReadContext user, Input input)
		{
			base.Validate(user, input);

			SceneObject so = _inventoryItem.Get(user);

			// Both times are required because PreEdit reads them through .Value.
			if (!so.ConstructionInfo.ConstructionStartTime.HasValue ||
				!so.ConstructionInfo.ConstructionFinishTime.HasValue)
				throw new ClientLogicException(ErrorCode.Inventory_InventoryItemIsInProgress, "Item instant is not in progress");

			if (input.BlackMarketItemId != null)
			{
				if (!user.BlackMarket.HasItems(input.BlackMarketItemId.Value))
					throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindBoughtItem, "There is no item with such id");
			}
			else if (!user.Resources.IsEnough(input.Price))
			{
				throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
			}
		}
		
		protected override void PreEdit(UserEditContext user, Input input)
		{
			SceneObject so = _inventoryItem.Get(user);

			_prevStartTime = so.ConstructionInfo.ConstructionStartTime.Value;
			
			DateTime finishTime = so.ConstructionInfo.ConstructionFinishTime.Value;
			
			_prevFinishTime = so.ConstructionInfo.ConstructionFinishTime.Value;
			
			// Paid boost: the item finishes at the current time and the start time stays as it
			// was.
			if (input.BlackMarketItemId == null)
			{
				so.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
			}
			else
			{
				// The boost length comes from the static black market data for the item id in the
				// input.
				BlackMarketItem blackMarketType = StaticData.Current.BlackMarketData.GetType(input.BlackMarketItemId.Value);
				// Say production starts at 10:00, finishes at 14:00, the boost is 7200 seconds and
				// the current time is 11:00. The new finish is 12:00 and the start becomes 08:00,
				// keeping the four-hour duration. Had the shifted finish fallen at or before
				// 11:00, only the finish would move, to 11:00.
				var date = finishTime.AddSeconds(-blackMarketType.BoostData.TimeSeconds);
				if (date <= user.Normalization.Time)
				{
					so.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
				}
				else
				{
					so.ConstructionInfo.ConstructionFinishTime = date;
					so.ConstructionInfo.ConstructionStartTime = so.ConstructionInfo.ConstructionStartTime.Value.AddSeconds(-blackMarketType.BoostData.TimeSeconds);
				}
			}

			base.PreEdit(user, input);
		}

		protected override bool Undo(UserEditContext user, Input input)
		{
			SceneObject so = _inventoryItem.Get(user);

			so.ConstructionInfo.ConstructionStartTime = _prevStartTime;
			so.ConstructionInfo.ConstructionFinishTime = _prevFinishTime;

			return base.Undo(user, input);
		}
	}
}
