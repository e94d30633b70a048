/*
 * Factory and extension helpers that build contexts from values and load them into a
 * Collection<T>. ContextUtils creates each item with new T() and then calls SetFake or Set on it.
 * CollectionUtils maps value sequences through those factories and passes the result to the
 * collection's Set or Set2. The mapping uses LINQ Select or an iterator, so items are created only
 * when the collection enumerates the sequence. Most overloads pass a null input sequence on as
 * null, and two sequences are concatenated with the first one first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;

namespace Assets.ViewModel.Base.Common.Contextes.Core
{
	public static class CollectionUtils
	{
		/// <summary>
		/// The item as a sequence of one.
		/// </summary>
		public static IEnumerable<T> ToEnumerbale<T>(this T item)
		{
			// Wraps the item in a one-element array.
			return new[] { item };
		}

		public static void SetFake<T>(this Collection<T> collection, int count) where T : Context, IFakeableContext, new()
		{
			// Builds count items, each created and then filled by SetFake.
			collection.Set(count, ContextUtils.MakeFake<T>);
		}
		
		public static void Add<T, TV>(this Collection<T> collection, TV value) where T : Context, ISettableContext<TV>, new()
		{
			collection.Add(ContextUtils.Make<T, TV>(value));
		}

		public static void SetByIndex<T>(this Collection<T> collection, int count) where T : Context, ISettableContext<int>, new()
		{
			// MakeByIndex is lazy; item i receives the value i, for 0 to count-1, when the
			// collection enumerates it.
			collection.Set(ContextUtils.MakeByIndex<T>(count));
		}

		public static void Set<T, TV>(this Collection<T> collection, IEnumerable<TV> values) where T : Context, ISettableContext<TV>, new()
		{
			collection.Set(values, ContextUtils.Make<T, TV>);
		}

		public static void Set<T, TD, TV>(this Collection<T> collection, IEnumerable<TV> values) where T : Context, ISettableContext<TV>, new() where TD: T, new()
		{
			// TD lets a collection typed for T be filled with instances of the derived type TD.
			collection.Set(values, ContextUtils.Make<TD, TV>);
		}
		
		public static void Set<T, TV1, TV2>(this Collection<T> collection, IEnumerable<TV1> values1, IEnumerable<TV2> values2) where T : Context, ISettableContext<TV1>, ISettableContext<TV2>, new()
		{
			// Both factories create the same T; values1 items come first, followed by values2
			// items.
			collection.Set(values1, values2, ContextUtils.Make<T, TV1>, ContextUtils.Make<T, TV2>);
		}
		
		public static void Add<T, TV>(this Collection<T> collection, UserReadContext user, TV value) where T : SimpleContext, ISettableContext2<TV>, new()
		{
			collection.Add(ContextUtils.Make<T, TV>(user, value));
		}

		public static void SetByIndex<T>(this Collection<T> collection, UserReadContext user, int count) where T : SimpleContext, ISettableContext2<int>, new()
		{
			collection.Set(ContextUtils.MakeByIndex<T>(user, count));
		}

		public static void Set<T, TV>(this Collection<T> collection, UserReadContext user, IEnumerable<TV> values) where T : SimpleContext, ISettableContext2<TV>, new()
		{
			// The lambda captures user, so every item is created with the same user.
			collection.Set(values, v => ContextUtils.Make<T, TV>(user, v));
		}
		
		public static void Set<T, TV1, TV2>(this Collection<T> collection, UserReadContext user, IEnumerable<TV1> values1, IEnumerable<TV2> values2) where T : SimpleContext, ISettableContext2<TV1>, ISettableContext2<TV2>, new()
		{
			collection.Set(values1, values2, v => ContextUtils.Make<T, TV1>(user, v), v => ContextUtils.Make<T, TV2>(user, v));
		}	

		public static void Set<T>(this Collection<T> collection, int count, Func<T> make) where T : Context
		{
			// Items are built in advance, unlike the value overloads. Zero gives an empty array,
			// and a negative count makes the array creation throw OverflowException.
			var items = new T[count];

			for (var i = 0; i < count; i++)
			{
				items[i] = make();
			}
			
			collection.Set(items);
		}
		
		public static void Set<T, TV>(this Collection<T> collection, IEnumerable<TV> values, Func<TV, T> make) where T : Context
		{
			// Select is deferred, so make runs each time the collection enumerates items, and each
			// enumeration creates new instances.
			IEnumerable<T> items = values == null ? null : values.Select(make);
			collection.Set(items);
		}
		
		public static void Set<T, TV>(this Collection<T> collection, IEnumerable<TV> values, Func<TV, int, T> make) where T : Context
		{
			// This Select overload also passes the zero-based position: values {a, b} call make(a,
			// 0), then make(b, 1).
			IEnumerable<T> items = values == null ? null : values.Select(make);
			collection.Set(items);
		}
		
		public static void Set<T, TV>(this Collection<T> collection, IEnumerable<TV> values1, IEnumerable<TV> values2, Func<TV, T> make) where T : Context
		{
			IEnumerable<T> items;

			if (values1 == null)
			{
				items = values2 == null ? null : values2.Select(make);
			}
			else
			{
				// Here the two sequences are joined before mapping, so one make handles both. The
				// overload below maps each sequence with its own factory and then joins them.
				items = values2 == null ? values1.Select(make) : values1.Concat(values2).Select(make);
			}
			
			collection.Set(items);
		}
		
		public static void Set<T, TV1, TV2>(this Collection<T> collection, IEnumerable<TV1> values1, IEnumerable<TV2> values2, Func<TV1, T> make1, Func<TV2, T> make2) where T : Context
		{
			IEnumerable<T> items;

			if (values1 == null)
			{
				items = values2 == null ? null : values2.Select(make2);
			}
			else
			{
				items = values2 == null ? values1.Select(make1) : values1.Select(make1).Concat(values2.Select(make2));
			}
			
			collection.Set(items);
		}
		
		public static void Set<T>(this Collection<T> collection, IEnumerable<T> items1, IEnumerable<T> items2) where T : Context
		{
			// Passes null only when both inputs are null; otherwise it passes whichever sequences
			// are present, first then second.
			collection.Set(
				items1 == null ? items2 :
					items2 == null ? items1 :
						items1.Concat(items2));
		}

		public static void Set2<T, TV>(this Collection<T> collection, IEnumerable<TV> values) where T : Context, ISettableContext<TV>, new()
		{
			// Each value becomes a function. Given an existing item, it sets v on that same
			// instance. Given null, it creates a new T first.
			var items = values == null ? null : values
				.Select<TV, Func<T, T>>(v =>
					(Func<T, T>)(x =>
					{
						if(x == null) x = new T();
						x.Set(v);
						return x;
					}));
			collection.Set2(items);
		}
		
		static Func<T, T> MakeSetter<T, TV>(TV v) where T : Context, ISettableContext<TV>, new()
		{
			return
				x =>
				{
					if(x == null) x = new T();
					x.Set(v);
					return x;
				};
		}

		public static void Set2<T, TV>(this Collection<T> collection, UserReadContext user, IEnumerable<TV> values) where T : Context, ISettableContext2<TV>, new()
		{
			// Same shape as the overload above, but each item receives user together with its
			// value.
			var items = values == null ? null : values.Select(v => MakeSetter<T, TV>(user, v));
			collection.Set2(items);
		}

		static Func<T, T> MakeSetter<T, TV>(UserReadContext user, TV v) where T : Context, ISettableContext2<TV>, new()
		{
			return
				x =>
				{
					if (x == null) x = new T();
					x.Set(user, v);
					return x;
				};
		}
	}

	public static class ContextUtils
	{
		public static T MakeFake<T>() where T : Context, IFakeableContext, new()
		{
			var item = new T();
			// The item is created with its parameterless constructor before SetFake runs, and this
			// holds for every factory here.
			item.SetFake();
			return item;
		}
		
		public static T Make<T, TV>(TV value) where T : Context, ISettableContext<TV>, new()
		{
			var item = new T();
			item.Set(value);
			return item;
		}
		
		public static T Make<T, TV>(UserReadContext user, TV value) where T : SimpleContext, ISettableContext2<TV>, new()
		{
			var item = new T();
			item.Set(user, value);
			return item;
		}
		
		public static IEnumerable<T> MakeByIndex<T>(int count) where T : Context, ISettableContext<int>, new()
		{
			for (int i = 0; i < count; i++)
			{
				// An iterator, so each item is created only when it is enumerated; enumerating
				// twice creates new instances.
				yield return Make<T>(i);
			}
		}
		
		public static IEnumerable<T> MakeByIndex<T>(UserReadContext user, int count) where T : Context, ISettableContext2<int>, new()
		{
			for (var i = 0; i < count; i++)
			{
				// Same as above, and the user passed in is given to every item.
				yield return Make<T>(user, i);
			}
		}
		
		public static T Make<T>(int index) where T : Context, ISettableContext<int>, new()
		{
			var item = new T();
			item.Set(index);
			return item;
		}
		
		public static T Make<T>(UserReadContext user, int index) where T : Context, ISettableContext2<int>, new()
		{
			var item = new T();
			item.Set(user, index);
			return item;
		}
	}
}
