using System.Collections.Generic;
using System.Linq;

namespace Assets.Common.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// Two null lists are equal; a null and a non-null list are not; otherwise the items are
        /// compared in order.
        /// </summary>
        public static bool NullableSequanceEquals<T>(this List<T> list, List<T> other)
        {
            if (list == null || other == null)
                return list == other;
            return list.SequenceEqual(other);
        }
    }
}
