/*
 * Gives read access to a user's troops factory queue and derives timing figures from it. The
 * constructor takes the factory and construction data from the user's game data through
 * MustBeUpdatable and keeps them for every query. Orders are grouped by looking up each order's
 * type in static data. Time estimates combine the per-unit construction ticks from
 * ConstructionData with each order's pending count and the remaining time of the unit in progress.
 * Start time and progress build on the time-left estimate, and group queue time sums it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Common.Events;

namespace Assets.Model.Base.Gameplay.Troops 
{
	public abstract class TroopsFactoryWrapperReadOnly
	{	
		/// <summary>
		/// The mutating subclass enqueues every order it adds, changes or removes here.
		/// </summary>
		public readonly UserEvent<TroopsOrder> OnTroopsOrderChanged = new UserEvent<TroopsOrder>("Construction.OnTroopsOrderChanged");
		
		protected TroopsFactoryWrapperReadOnly(User user) 
		{
			Factory = user.GameData.TroopsData.TroopsFactory.MustBeUpdatable();
			ConstructionData = user.GameData.ConstructionData.MustBeUpdatable();
		}
		
		protected readonly TroopsFactory Factory;
		
		protected readonly ConstructionData ConstructionData;
		
		protected static readonly Dependencies.Logging.ILog Log = Dependencies.Logging.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
		
		public IEnumerable<TroopsOrder> Orders 
		{
			get { return Factory.Orders.AsReadOnly(); }
		}
		
		public int OrdersCount 
		{
			get { return Factory.Orders.Count; }
		}
		
		public TroopsOrder GetOrder(long id) 
		{
			return Factory.Orders.FirstOrDefault(order => order.Id == id);
		}
		
		public TroopsOrder GetFirstOrder(TroopsGroupId id) 
		{
			return Factory.Orders.FirstOrDefault(order => StaticData.GetObjectType(order.TypeId).TroopsInfo.GroupId == id);
		}
		
		public TroopsOrder GetLastOrder(TroopsGroupId id) 
		{
			// Returns the last order in queue order whose type belongs to the group, or null; the
			// subclass adds and removes orders at this point.
			return Factory.Orders.LastOrDefault(order => StaticData.GetObjectType(order.TypeId).TroopsInfo.GroupId == id);
		}
		
		public TroopsOrder[] GetOrders(TroopsGroupId id) 
		{
			return Factory.Orders.Where(order => StaticData.GetObjectType(order.TypeId).TroopsInfo.GroupId == id).ToArray();
		}
		
		public TroopsOrder[] GetOrdersInProgress()
		{
			// An order counts as in progress when its construction start time is set.
			return Factory.Orders.Where(troopsOrder => troopsOrder.ConstructionInfo.ConstructionStartTime.HasValue).ToArray();
		}
		
		public static long GetMaxOrderSize(SceneObjectType sot) {
			// A few specific type ids get fixed caps first. Other types are capped by group: recon
			// aerospace gets 25, other aerospace gets 5, and any other group is effectively
			// unlimited.
			if (sot.Id == 45 || sot.Id == 49 || sot.Id == 84) {
				return 50;
			} else if (sot.Id == 46 || sot.Id == 50 || sot.Id == 85) {
				return 50;
			} else if (sot.Id == 47 || sot.Id == 51 || sot.Id == 86) {
				return 25;
			} else if (sot.Id == 48 || sot.Id == 52 || sot.Id == 87) {
				return 10;
			} else if (sot.Id == 9003 || sot.Id == 9004) {
				return 8;
			} else {
				switch (sot.TroopsInfo.GroupId) {
				case TroopsGroupId.Infantry:
				case TroopsGroupId.Infantry2:
					return 100;
				case TroopsGroupId.Armoured:
				case TroopsGroupId.Armoured2:
					return 25;
				case TroopsGroupId.Artillery:
				case TroopsGroupId.Artillery2:
					return 10;
				case TroopsGroupId.Aerospace:
				case TroopsGroupId.Aerospace2:
					return sot.TroopsInfo.KindId == TroopsKindId.Recon ? 25 : 5;
				default:
					return long.MaxValue;
				}
			}
		}
		
		public bool IsOrderEnabled(UserReadContext user, TroopsGroupId id) 
		{
			var type = default(SceneObjectType);
			// Each primary group is checked through one representative type's buying requirements,
			// and it is enabled when nothing is missing. Groups without a case here return false.
			switch (id) {
			case TroopsGroupId.Infantry:
				type = StaticData.GetObjectType(1);
				break;
			case TroopsGroupId.Armoured:
				type = StaticData.GetObjectType(5);
				break;
			case TroopsGroupId.Artillery:
				type = StaticData.GetObjectType(9);
				break;
			case TroopsGroupId.Aerospace:
				type = StaticData.GetObjectType(13);
				break;
			}

			if (type != null) {
				var missedObjects = user.Buying.GetBuyingObject(type).Buyable.MissingObjects;
				return missedObjects == null || missedObjects.Count == 0;
			} else {
				return false;
			}
		}
		
		public TimeSpan? GetOrderTotalTimeLeft(TroopsOrder order) 
		{
			if (order == null) 
				return null; 
			
			var type = StaticData.GetObjectType(order.TypeId);
			
			if (type == null) 
				return null;
			
			var constructionTicks = ConstructionData.GetConstructionTicks(order);
			var constructionSeconds = TimeSpan.FromTicks(constructionTicks).TotalSeconds;
			
			// Pending units include the one in progress when LeftTime is set, so that unit is
			// counted by its remaining time instead of a full period. Example: 4 pending, 30 s per
			// unit and 10 s left give 3 * 30 + 10 = 100 s; without LeftTime the result is 4 * 30 =
			// 120 s.
			var unitsLeft = order.PendingCount  - (!order.ConstructionInfo.LeftTime.HasValue ? 0 : 1);
			var currentLeftTime = !order.ConstructionInfo.LeftTime.HasValue ? 0 : order.ConstructionInfo.LeftTime.Value.TotalSeconds;
			
			var totalLeftTime = unitsLeft * constructionSeconds + currentLeftTime;
			
			return TimeSpan.FromSeconds(totalLeftTime); 
		}
		
		public TroopsOrder GetOrderWithMinimalTotalTimeLeft(TroopsOrder[] orders)
		{
			if (orders == null || orders.Length == 0) {
				return null;
			}
			
			var times = new TimeSpan?[orders.Length];
			for (int t = 0; t < orders.Length; t++) {
				times[t] = GetOrderTotalTimeLeft(orders[t]);
			}
			
			// Starts from the first order and takes any later order with a strictly smaller time.
			// Null times are skipped, a null first time is replaced by the first non-null one, and
			// when every time is null the first order is returned.
			int order = 0;
			var minTime = times[0];
			for (int i = 1; i < times.Length; i++) {
				if(!times[i].HasValue) {
					continue;
				}

				if(!minTime.HasValue || minTime.HasValue && times[i].Value < minTime.Value) {
					order = i;
					minTime = times[i];
				}
			}
			
			return orders[order];
		}
		
		public TimeSpan? GetFirstOrderTotalTimeLeft(TroopsGroupId id) 
		{
			return GetOrderTotalTimeLeft(GetFirstOrder(id));
		}
		
		public DateTime? GetOrderTotalStartTime(TroopsOrder order) 
		{
			// Requires LeftTime, so an order without a unit in progress gives null.
			if (order == null || order.ConstructionInfo.LeftTime == null) 
				return null; 
			
			var type = StaticData.GetObjectType(order.TypeId);
			
			if (type == null) 
				return null;

			var constructionTicks = ConstructionData.GetConstructionTicks(order);
			var constructionSeconds = TimeSpan.FromTicks(constructionTicks).TotalSeconds;
			
			// Elapsed work is the finished units plus the spent part of the current unit. Example:
			// total 10, pending 4, 30 s per unit and 10 s left give 6 * 30 + 20 = 200 s before the
			// normalized current time.
			var unitsProcessed = order.TotalCount - order.PendingCount;
			var currentLeftTime = constructionSeconds - order.ConstructionInfo.LeftTime.Value.TotalSeconds;
			
			var totalProcessedTime = unitsProcessed * constructionSeconds + currentLeftTime;
			
			return UserReadContext.Current.Normalization.Time - TimeSpan.FromSeconds(totalProcessedTime); 
		}
		
		public int? GetOrderTotalProgress(TroopsOrder order)
		{		
			if (order == null)
				return null;
						
			var curTime = UserReadContext.Current.Normalization.Time;
		    var startTime = GetOrderTotalStartTime(order);
		    DateTime? orderEndTime = null;
		    var leftTime = GetOrderTotalTimeLeft(order);
		    if (leftTime != null)
		    {
		        orderEndTime = curTime + leftTime.Value;
		    }

		    if(orderEndTime == null || startTime == null)
				return null;
			
			var timeLeftInSeconds = (orderEndTime.Value - curTime).TotalSeconds;
			var totalTimeDuring = (orderEndTime.Value - startTime.Value).TotalSeconds;
			// Progress is the elapsed share of start-to-end, truncated to an int. Example: 100 s
			// left on an order started 200 s ago gives 100 * (1 - 100 / 300) = 66.
			return (int)(100 * (1 - timeLeftInSeconds / totalTimeDuring));
		}
		
		public TimeSpan GetGroupQueueTime(UserReadContext user, TroopsGroupId groupId)
		{
			TimeSpan queueBuildingTime = new TimeSpan();
			// Orders come from the factory of the passed context, not from this instance, and
			// orders without an estimate add nothing.
			var orders = user.Troops.Factory.GetOrders(groupId);
			foreach(var order in orders) 
			{
				var orderTime = GetOrderTotalTimeLeft(order);
				if(orderTime != null)
					queueBuildingTime += orderTime.Value;
			}
			
			return queueBuildingTime;
		}
	}
}
