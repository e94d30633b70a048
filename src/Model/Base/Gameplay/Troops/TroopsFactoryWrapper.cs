/*
 * Adds the mutating side of the troops factory queue on top of the read-only wrapper. Both
 * operations work on the last order of the troop type's group, and every order they touch is
 * queued on OnTroopsOrderChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Troops
{
	public class TroopsFactoryWrapper : TroopsFactoryWrapperReadOnly
	{		
		public TroopsFactoryWrapper(User user) : base(user) {}
	
		public List<TroopsOrder> Orders {
			get { return Factory.Orders; }
		}
		
		public void AddOrder(UserEditContext cx,
			Common.SceneObjectTypes.SceneObjectType sot, long count, DateTime time,
			out bool firstOrderAdded
		)
		{
			var maxOrderSize = GetMaxOrderSize(sot);
			firstOrderAdded = false;
			// Splits count into orders of at most the max order size. The group's last order is
			// topped up when it has the same type and room; otherwise a new order with the next id
			// is appended. Example: cap 25, last order at 20, adding 40 gives 25, then new orders
			// of 25 and 10.
			while (count > 0) {
				var order = GetLastOrder(sot.TroopsInfo.GroupId);
				var added = 0L;
				if (order != null && order.TypeId == sot.Id && order.TotalCount < maxOrderSize) {
					added = Math.Min(maxOrderSize - order.TotalCount, count);
					order.TotalCount += added;
					order.PendingCount += added;
					OnTroopsOrderChanged.Enqueue(order);
				} else {
					added = Math.Min(maxOrderSize, count);
					var newOrder = new TroopsOrder(++Factory.NextOrderId, sot.Id, added);
					// Only when the group had no order does the construction period start at time
					// and firstOrderAdded become true.
					if (order == null) { 
						cx.ConstructionData.SetConstructionPeriod(newOrder, time, false);
						firstOrderAdded = true;
					}
					
					Factory.Orders.Add(newOrder);
					OnTroopsOrderChanged.Enqueue(newOrder);
				}
				
				count -= added;
			}
		}
		
		public void RemoveOrder(Common.SceneObjectTypes.SceneObjectType sot, long count) {
			// Takes units from the group's tail order and deletes emptied orders. It throws if
			// that order is of another type, and it stops when the group has no orders left.
			while (count > 0) {
				var order = GetLastOrder(sot.TroopsInfo.GroupId);
				long removed = 0;
				if (order != null) {
					removed = Math.Min(order.TotalCount, count);
					if (order.TypeId == sot.Id) {
						order.TotalCount -= removed;
						order.PendingCount -= removed;
					} else {
						throw new ClientLogicException("Can't remove order from factory /r/n Troops type id = {0} /r/n Count = {1}", sot.Id, count);
					}
					if (order.TotalCount == 0) {
						Factory.Orders.Remove(order);
					}

					OnTroopsOrderChanged.Enqueue(order);
				} else {
					break;
				}
				
				count -= removed;
			}
		}
	}
}
