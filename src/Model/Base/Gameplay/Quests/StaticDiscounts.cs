/*
 * Holds the discounts that come from global events and answers which one is running now for each
 * discount type. Set takes the active and upcoming events and records every event in start-date
 * order. It also builds one queue per discount type, ordered by start date. Get reads the head of
 * a type's queue against server time and permanently removes expired heads, so reads shrink the
 * queues. The three properties fall back to a default when no discount is running: static data for
 * the black market and resurrection, and zero for boosters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Static;

namespace Assets.Model.Base.Gameplay.Quests
{
    public class StaticDiscounts
    {
        /// <summary>
        /// Maps a type id (the enum cast to int) to its discounts sorted by start date. A type with
        /// no matching events has no key at all.
        /// </summary>
        private readonly Dictionary<int, Queue<Discount>> _discounts;
        /// <summary>
        /// Returned as the live list by GetAll, so callers see later additions and can change it.
        /// </summary>
        private readonly List<Discount> _allDiscounts;

        public StaticDiscounts()
        {
            _discounts = new Dictionary<int, Queue<Discount>>();
            _allDiscounts = new List<Discount>();
        }

        public double BlackMarket
        {
            get { return Get(StaticDiscountTypeId.BlackMarket, StaticData.Current.BlackMarketData.DiscountPercent); }
        }

        public double Resurrection
        {
            get { return Get(StaticDiscountTypeId.Resurrection, StaticData.Current.ResurrectionData.StaticDiscount); }
        }

        public double Boosters
        {
            get { return Get(StaticDiscountTypeId.Boosters, 0); }
        }

        /// <summary>
        /// Gives the running discount's value, or the caller's default when Get finds nothing.
        /// </summary>
        private double Get(StaticDiscountTypeId typeId, double defaultValue)
        {
            Discount discount = Get(typeId);
            return discount == null ? defaultValue : discount.Value;
        }

        public List<Discount> GetAll()
        {
            return _allDiscounts;
        }

        /// <summary>
        /// Walks the queue head. Example with the queue [A ended yesterday, B running, C starts
        /// tomorrow]: A is dequeued and B is returned. If only C were left, null is returned and C
        /// stays for later calls.
        /// </summary>
        public Discount Get(StaticDiscountTypeId typeId)
        {
            DateTime now = AppModel.ServerTime.UtcNow;

            Queue<Discount> discounts;
            if (!_discounts.TryGetValue((int) typeId, out discounts))
                return null;

            Discount discount;
            while (true)
            {
                if (discounts.Count == 0)
                    return null;
                discount = discounts.Peek();
                if (discount.StartTime > now)
                    return null;
                // The comparison is inclusive, so a discount whose ExpirationTime equals now still
                // counts as running.
                if (discount.ExpirationTime >= now)
                    break;
                discounts.Dequeue();
            }

            return discount;
        }

        /// <summary>
        /// Either list may be null. Calls append rather than replace, and Dictionary.Add in
        /// AddDiscounts throws if a type that already has a queue gets matching events again.
        /// </summary>
        public void Set(List<GlobalEvent> active, List<GlobalEvent> upcoming)
        {
            var allEvents = new List<GlobalEvent>();
            if (active != null)
                allEvents.AddRange(active);
            if (upcoming != null)
                allEvents.AddRange(upcoming);

            // An event that lists several type ids appears once here but goes into each matching
            // type's queue.
            foreach (GlobalEvent globalEvent in allEvents.OrderBy(e => e.DateFilter.DateFrom))
                _allDiscounts.Add(new Discount(globalEvent));

            AddDiscounts(StaticDiscountTypeId.BlackMarket, allEvents);
            AddDiscounts(StaticDiscountTypeId.Resurrection, allEvents);
            AddDiscounts(StaticDiscountTypeId.Boosters, allEvents);
        }

        /// <summary>
        /// Each call creates a fresh Discount object per event, separate from those in
        /// _allDiscounts. The queue is created lazily, so a type with no events leaves Get
        /// returning null.
        /// </summary>
        private void AddDiscounts(StaticDiscountTypeId typeId, List<GlobalEvent> allEvents)
        {
            IOrderedEnumerable<GlobalEvent> filteredEvents = allEvents
                .Where(e => e.GlobalEventStaticDiscountData.TypeIds.Contains((int)typeId))
                .OrderBy(e => e.DateFilter.DateFrom);

            Queue<Discount> discounts = null;
            foreach (GlobalEvent globalEvent in filteredEvents)
            {
                if (discounts == null)
                    discounts = new Queue<Discount>();
                discounts.Enqueue(new Discount(globalEvent));
            }
            if (discounts != null)
                _discounts.Add((int) typeId, discounts);
        }
    }
}
