/*
 * Feeds the mission progress bar with the collected total as a whole number, one marker per step
 * threshold, and a fill value that GlobalEventsHelper computes from the thresholds and the current
 * amount.
 */
using System.Collections.Generic;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;

namespace Assets.ViewModel.Base.Forms.AllianceMissionForm
{
    public class AllianceMissionProgressContext : SimpleContext
	{
        public readonly StringProperty TotalCollected = new StringProperty();

        public readonly DoubleProperty ProgressValue = new DoubleProperty();

        public readonly Collection<AllianceMissionProgressItemContext> RangeItemsList = new Collection<AllianceMissionProgressItemContext>();

        public void Set(List<double> values, double currentValue, int stepNumber)
		{
			// The amount is truncated first, so 1234.9 is shown and measured as 1234.
			int currentIntValue = (int)currentValue;
			TotalCollected.Set(currentIntValue);

            CollectionUtils.Set(RangeItemsList, GetCollection(values));

            ProgressValue.Set(GlobalEventsHelper.GetRangeProgressValue(values, currentIntValue));
		}

        /// <summary>
        /// Yields a leading zero marker and then one per threshold. Thresholds 100, 250 and 500
        /// give markers 0, 100, 250 and 500, with only 500 marked last and without a separator. The
        /// leading marker has no separator either.
        /// </summary>
        public IEnumerable<AllianceMissionProgressItemContext.Params> GetCollection(List<double> values)
        {
            var lastIndex = values.Count - 1;
            
            yield return new AllianceMissionProgressItemContext.Params
            {
                RangeValue = 0,
                IsLastInList = false,
                ShowSeparator = false
            };

            for (var i = 0; i < values.Count; i++)
            {
                yield return new AllianceMissionProgressItemContext.Params
                {
                    RangeValue = values[i],
                    IsLastInList = i == lastIndex,
                    ShowSeparator = i != lastIndex
                };
            }
        }
    }
}
