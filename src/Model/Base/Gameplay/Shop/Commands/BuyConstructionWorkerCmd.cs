/*
 * Buys a permanent construction worker. PreEdit charges the price for the next worker and raises
 * the worker count. When temporary workers push the total above the static maximum, it drops the
 * first temporary worker. Undo puts back the price, the count and that dropped entry, and Edit
 * settles any difference between the charged price and the one in the Output.
 */
using System;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
	public class BuyConstructionWorkerCmd : UserEditCmd<BuyConstructionWorkerCmd.Output>
	{

		public class Output
		{
			[Json("r")]
			public Resources Price;
		}

		private DateTime? DeletedAdditionalConstructionWorker;
		private Resources _price;

		public BuyConstructionWorkerCmd()
		{
			EventCategory = EventCategory.Shop;
			Init("BuyConstructionWorker");
		}

		protected override void PreEdit(UserEditContext user)
		{
			// The price is looked up from the count before the increment below, so it is the price
			// of the worker being bought.
			_price = StaticData.Current.ConstructionData.GetWorkerNextPrice(user.ConstructionData.ConstructionWorkersCount);
			
			if (!user.Resources.IsEnough(_price))
				throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "not enought resources");

			user.Resources.Substract(_price);
			user.ConstructionData.ConstructionWorkersCount++;

			// This must run after the increment so the new worker counts toward the limit.
			CheckConstructionWorkersExceedLimit(user);

			user.Workers.Update();
		}

		protected override void Edit(UserEditContext user, Output output)
		{
			// Refunds the gap when the server charged a different amount, leaving the static price as
			// it is; a negative gap means the server charged more.
			if (_price.NotEquals(output.Price))
				user.Resources.Add(Resources.Substract(_price, output.Price));
		}

		protected override bool Undo(UserEditContext user)
		{
			user.Resources.Add(_price);
			user.ConstructionData.ConstructionWorkersCount--;

			if (DeletedAdditionalConstructionWorker != null)
				user.ConstructionData.AdditionalWorkersExpireDateTimes.Insert(0, DeletedAdditionalConstructionWorker.Value);

			user.Workers.Update();
			return false;
		}

		private void CheckConstructionWorkersExceedLimit(UserEditContext user)
		{
			var additionalWorkers = user.ConstructionData.AdditionalWorkersExpireDateTimes;
			var additionalWorkersCount = additionalWorkers == null ?  0 : additionalWorkers.Count;
			var constructionWorkersCount = user.ConstructionData.ConstructionWorkersCount;
			var activeWorkersCount = additionalWorkersCount + constructionWorkersCount;
			var constructionWorkersMaxCount = StaticData.Current.ConstructionData.GetWorkerMaxCount();

			// With a maximum of 5, 4 workers plus 1 temporary become 5 + 1 = 6 after buying, so
			// the entry at index 0 is removed and remembered for Undo.
			if (additionalWorkersCount > 0 && activeWorkersCount > constructionWorkersMaxCount)
			{
				DeletedAdditionalConstructionWorker = additionalWorkers[0];
				additionalWorkers.RemoveAt(0);
			}
		}
	}
}
