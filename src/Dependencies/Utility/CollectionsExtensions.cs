/*
 * Extension helpers that let enum values be stored in and looked up in List<int>, remove list
 * items by swapping in the last element, search arrays and map arrays into new arrays.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Assets.Dependencies.Utility
{
	public static class CollectionsExtensions
	{
		private static IFormatProvider FP
		{
			// Current culture is passed to IConvertible.ToInt32; for enum values the integer
			// result does not depend on it.
			get { return CultureInfo.CurrentCulture; }
		}

		public static bool Contains<TEnum>(this List<int> list, TEnum value)
			where TEnum : struct, IConvertible
		{
			// The enum is turned into its integer value before searching, so the list holds plain
			// ints, e.g. a value of 3 matches the int 3.
			return list.Contains(value.ToInt32(FP));
		}

		public static void Add<TEnum>(this List<int> list, TEnum value)
			where TEnum : struct, IConvertible
		{
			list.Add(value.ToInt32(FP));
		}

		/// <summary>
		/// <para>removes item from the list without saving original order</para>
		/// </summary>
		public static bool RemoveFast<T>(this List<T> thisList, T toRemove)
		{
			int i = thisList.IndexOf(toRemove);
			return RemoveFastAt(thisList,i);
		}

		/// <summary>
		/// <para>removes item from the list without saving original order</para>
		/// </summary>
		public static bool RemoveFastAt<T>(this List<T> thisList, int index)
		{
			// IndexOf returns -1 when the item is absent, so RemoveFast returns false without
			// touching the list.
			if (index != -1 && index < thisList.Count)
			{
				// The last two positions are removed directly, since removing them shifts at most
				// one element. Elsewhere the last item fills the gap: removing index 1 from
				// [a,b,c,d,e] gives [a,e,c,d].
				if (index == thisList.Count - 1 || index == thisList.Count - 2)
					thisList.RemoveAt(index);
				else
				{
					thisList[index] = thisList[thisList.Count - 1];
					thisList.RemoveAt(thisList.Count - 1);
				}
				return true;
			}
			return false;
		}

		public static bool Contains<T>(this T[] array, T value)
		{
			// Casting to the interface uses the array's own ICollection<T>.Contains with default
			// equality.
			return ((ICollection<T>)array).Contains(value);
		}

		public static int IndexOf<T>(this T[] array, T value)
		{
			return ((IList<T>)array).IndexOf(value);
		}

		/// <summary>
		/// Builds a new array of the same length by applying selector to each element in order; a
		/// null array throws, an empty one yields a new empty array.
		/// </summary>
		public static TRes[] CopyTo<TSource, TRes>(this TSource[] array, Func<TSource, TRes> selector)
		{
			if (array == null)
				throw new ArgumentNullException("array");
			if (array.Length == 0)
				return new TRes[] { };

			TRes[] res = new TRes[array.Length];
			for (int i = 0; i < array.Length; i++)
				res[i] = selector(array[i]);
			return res;
		}
	}
}
