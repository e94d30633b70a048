/*
 * Holds values at sorted points and looks up the value exactly at a point, at the nearest point
 * below, or at the nearest point above. Each lookup returns the caller's default when no point
 * qualifies. SortedList keeps Items ordered by key, and the private Try methods rely on that order
 * when they scan.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Json;

namespace Assets.Model.Base.Gameplay.Quests
{
    public class Scale<TPoint, TValue> where TPoint : System.IComparable
    {
        [JsonAttribute("s")]
        public SortedList<TPoint, TValue> Items = new SortedList<TPoint, TValue>();

        [JsonSkip]
        public IList<TValue> Values
        {
            get { return Items.Values; }
        }

        public Scale<TPoint, TValue> Clone()
        {
            return Clone<Scale<TPoint, TValue>>();
        }

        /// <summary>
        /// Copies each entry into a new TClone. The new() constraint lets subclasses clone into
        /// their own type.
        /// </summary>
        protected TClone Clone<TClone>() where TClone : Scale<TPoint, TValue>, new()
        {
            TClone result = new TClone();

            foreach (var item in Items)
                result.Items.Add(item.Key, item.Value);

            return result;
        }

        /// <summary>
        /// SortedList.Add throws on a duplicate point. Returning this allows chained calls.
        /// </summary>
        public Scale<TPoint, TValue> Add(TPoint point, TValue value)
        {
            Items.Add(point, value);

            return this;
        }

        public TValue GetPrev(TPoint point, [Optional] TValue defaultValue)
        {
            TValue result;

            return TryGetPrev(point, out result) ? result : defaultValue;
        }

        /// <summary>
        /// Finds the value at the greatest key not above the point. For example, with keys 10, 20
        /// and 30, point 25 gives the value at 20 and point 30 gives the value at 30. Point 5
        /// fails, so the default is used.
        /// </summary>
        bool TryGetPrev(TPoint point, out TValue value)
        {
            value = default(TValue);

            if (Items.Count == 0)
                return false;
            else if (point.CompareTo(Items.Keys[0]) < 0)
                return false;
            else
            {
                foreach (var item in Items)
                {
                    int compareResult = item.Key.CompareTo(point);

                    if (compareResult <= 0)
                    {
                        value = item.Value;
                        continue;
                    }

                    break;
                }

                return true;
            }
        }

        public TValue GetNext(TPoint point, [Optional] TValue defaultValue)
        {
            TValue result;

            return TryGetNext(point, out result) ? result : defaultValue;
        }

        /// <summary>
        /// Scans from the end to find the value at the smallest key not below the point. For
        /// example, with keys 10, 20 and 30, point 15 gives the value at 20. Point 35 fails.
        /// </summary>
        bool TryGetNext(TPoint point, out TValue value)
        {
            value = default(TValue);

            if (Items.Count == 0)
                return false;

            int lastIndex = Items.Count - 1;

            if (point.CompareTo(Items.Keys[lastIndex]) > 0)
                return false;
            else
            {
                for (int i = Items.Count - 1; i >= 0; i--)
                {
                    int compareResult = Items.Keys[i].CompareTo(point);

                    if (compareResult >= 0)
                    {
                        value = Items.Values[i];
                        continue;
                    }

                    break;
                }

                return true;
            }
        }

        public TValue Get(TPoint point, [Optional] TValue defaultValue)
        {
            TValue result;

            return TryGetExact(point, out result) ? result : defaultValue;
        }

        /// <summary>
        /// Matches with CompareTo equal to zero in a linear scan instead of a keyed lookup.
        /// </summary>
        bool TryGetExact(TPoint point, out TValue value)
        {
            foreach (var item in Items)
            {
                TPoint key = item.Key;

                if (key.CompareTo(point) == 0)
                {
                    value = item.Value;
                    return true;
                }
            }

            value = default(TValue);
            return false;
        }
    }
}
