/*
 * Builds a discount from a global event by copying its static discount value and turning the
 * event's date filter into a start and expiration window.
 */
using System;

namespace Assets.Model.Base.Gameplay.Quests
{
    public class Discount
    {
        public readonly double Value;
        public readonly DateTime StartTime;
        public readonly DateTime ExpirationTime;
        public readonly GlobalEvent Event;

        public Discount(GlobalEvent discountEvent)
        {
            Event = discountEvent;
            Value = discountEvent.GlobalEventStaticDiscountData.DiscountValue;
            // A missing bound leaves that side of the window open, using DateTime.MinValue or
            // DateTime.MaxValue.
            StartTime = (discountEvent.DateFilter.DateFrom != null) ? (DateTime)discountEvent.DateFilter.DateFrom : DateTime.MinValue;
            ExpirationTime = (discountEvent.DateFilter.DateTo != null) ? (DateTime)discountEvent.DateFilter.DateTo : DateTime.MaxValue;
        }
    }
}
