/*
 * Keeps a user's troop-training orders and the next order id, merges them from another copy by
 * order Id, hashes them, and gives the normalization loop the earliest order whose finish time has
 * passed. Both merge callbacks queue the order on OnTroopsOrderChanged; the second also cancels
 * its local notification and, unless the order finished instantly, raises a training-completed
 * notification.
 */
namespace Assets.Model.Base.Gameplay.Troops
{
	using System;
	using System.Collections.Generic;
	using Json;
	using Normalization;

	public class TroopsFactory : INormalizable, IUpdatable<TroopsFactory>
	{
		[Json("o")]
		public List<TroopsOrder> Orders = new List<TroopsOrder>();

		[Json("i")]
		public long NextOrderId;

		#region IUpdatable implementation
		public void Update(UserEditContext user, TroopsFactory other)
		{
			this.NextOrderId = other.NextOrderId;
			UpdatableUtils.UpdateAll(user, ref this.Orders, other.Orders,
				(t, o) => t.Id == o.Id,
				(u, order) => {	u.Troops.Factory.OnTroopsOrderChanged.Enqueue(order); },
				(u, order) =>
				{
					if (!order.ConstructionInfo.InstantFinish)
					{
						u.Notifications.TrainingCompleted(order);
					}

					AppModel.LocalNotifications.CancelTroops((int)order.Id);
					u.Troops.Factory.OnTroopsOrderChanged.Enqueue(order);
				});
		}

		public int CalcHash()
		{
			return this.NextOrderId.GetHashCode() * 397 ^ 
				(this.Orders == null ? 0 : UpdatableUtils.CalcHash(this.Orders, o => o.CalcHash()));
		}
		#endregion

		#region INormalizable implementation
		public INEvent GetNextEvent(UserEditContext user, DateTime time)
		{
			var order = this.GetNextFinishedOrder(ref time);
			return order != null ? new NEventTroopsFinished(order, time) : null;
		}

		/// <summary>
		/// Each accepted order lowers time to its own due time, so the result is the last order
		/// holding the earliest due time at or before the input: with time 10 and due times 5, 3, 3
		/// it returns the third order and sets time to 3, which GetNextEvent puts into the event.
		/// </summary>
		private TroopsOrder GetNextFinishedOrder(ref DateTime time)
		{
			TroopsOrder resul = null;
			foreach (var order in this.Orders)
			{
				var toggleTime
					= order.BoostNormalizationTime
					?? order.ConstructionInfo.ConstructionFinishTime;
				if (toggleTime == null || toggleTime.Value > time) continue;
				resul = order;
				time = toggleTime.Value;
			}

			return resul;
		}
		#endregion
	}
}
