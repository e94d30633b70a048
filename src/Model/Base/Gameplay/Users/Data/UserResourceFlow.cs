using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Static;
using Json;

namespace Assets.Model.Base.Gameplay.Users.Data
{
	public class UserResourceFlow
	{
		[JsonAttribute("i")]
		public long UserId;

		[JsonAttribute("c")]
		public int ResourceCaravansSentToday;

		[JsonAttribute("x")]
		public List<DailyResourceFlow> DailyResourceFlows;

		/// <summary>
		/// Sums the flows of days still inside the limit period and clamps the sum to plus or minus
		/// the limit, then drops expired days. This mutates the list, so calling it changes stored
		/// data.
		/// </summary>
		public double GetResources(DateTime time)
		{
			if (DailyResourceFlows == null)
				return 0;

			// Un-apply expired resource flow limit periods and apply the difference

			int limitPeriod = StaticData.Current.KnownUsersData.UserResourceFlowLimitPeriodDays;
			double limit = StaticData.Current.KnownUsersData.UserResourcesFlowLimit;

			double consideredResources = 0;

			int i;

			// Walks newest to oldest; i ends at the newest expired entry, or -1 when none expired.
			for (i = DailyResourceFlows.Count - 1; i >= 0; i--)
			{
				DailyResourceFlow dayFlow = DailyResourceFlows[i];

				if ((time.Date - dayFlow.Date).TotalDays >= limitPeriod)
					break; // the daily resource flow considered expired, stop iteration

				consideredResources += dayFlow.Resources;
			}

			// re-apply expired limit period amount
			int exp = i;

			// When the sum is out of range, expired days are folded into the oldest kept day until
			// it fits. Once none are left, the oldest kept day absorbs the exact amount needed to
			// land on the limit. Example: limit 100, sum 130 with nothing expired adds -30.
			while (consideredResources < -limit || consideredResources > limit)
			{
				if (i >= 0)
				{
					// borrow from expired data
					double flow = DailyResourceFlows[i--].Resources;
					// exp + 1 is the oldest day inside the period. This loop only runs when the
					// sum is nonzero, so at least one kept day exists.
					DailyResourceFlows[exp + 1].Resources += flow;
					consideredResources += flow;
				}
				else
				{
					// return back to the limits
					double flow = consideredResources < -limit ? -(limit + consideredResources) : limit - consideredResources;
					DailyResourceFlows[exp + 1].Resources += flow;
					consideredResources += flow;
				}
			}

			// remove old entries first
			if (exp >= 0)
				DailyResourceFlows.RemoveRange(0, exp + 1);

			return consideredResources;
		}

		public void AddResources(DateTime time, double resources)
		{
			var dailyResourceFlow = GetOrAddDailyResourceFlow(time);
			dailyResourceFlow.Resources += resources;
		}

		/// <summary>
		/// Gets the flow item for the specified date, or creates a new one if the specified date item doesn't exists.
		/// If the specified date is older then the last flow item date, the last item is considered as current and returned.
		/// </summary>
		private DailyResourceFlow GetOrAddDailyResourceFlow(DateTime time)
		{
			if (DailyResourceFlows == null || DailyResourceFlows.Count == 0 || DailyResourceFlows.Last().Date != time.Date)
			{
				var newDailyResourceFlow = new DailyResourceFlow(0, time.Date);
				if (DailyResourceFlows == null)
					DailyResourceFlows = new List<DailyResourceFlow>();
				DailyResourceFlows.Add(newDailyResourceFlow);
			}

			return DailyResourceFlows.Last();
		}
	}
}
