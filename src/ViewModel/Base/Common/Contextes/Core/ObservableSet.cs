/*
 * Keeps a set of contexts, keyed by an Int64 id taken from each value, in step with a sequence of
 * values. Contexts whose id is still present are updated in place. Unmatched contexts are reused
 * for new values first, and then new contexts are fetched from a cache or a factory. A single
 * Changed event reports net additions and removals, and removed contexts are disabled and parked
 * for reuse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using Assets.Dependencies.Utility;

namespace Assets.ViewModel.Base.Common.Contextes.Core
{
	public abstract class ObservableSetBase<TContext>
		where TContext : class, IContext
	{
		/// <summary>
		/// Maps each id to its context. The values are expected to be TContext, because Contexts
		/// casts them back.
		/// </summary>
		protected readonly Dictionary<Int64, IContext> _contexts = new Dictionary<Int64, IContext>();
		private ChangedDelegate _changed;

		protected ObservableSetBase() { }

		public event ChangedDelegate Changed
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this._changed += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this._changed -= value;
			}
		}

		public IEnumerable<TContext> Contexts
		{
			get
			{
				return this._contexts.Values.Cast<TContext>();
			}
		}

		public Int32 Count { get { return this._contexts.Count; } }

		protected void Raise( IEnumerable<TContext> added, IEnumerable<TContext> removed )
		{
			if( this._changed != null ) this._changed( added, removed );
		}

		public void EnableChildren()
		{
			foreach ( TContext context in this.Contexts )
			{
				context.Enable();
			}
		}

		public void DisableChildren()
		{
			foreach ( TContext context in this.Contexts )
			{
				context.Disable();
			}
		}

		/// <summary>
		/// Disables and drops every context without raising Changed.
		/// </summary>
		public virtual void Clear()
		{
			this.DisableChildren();
			this._contexts.Clear();
		}

		public delegate void ChangedDelegate( IEnumerable<TContext> added, IEnumerable<TContext> removed );
	}

	/// <summary>
	/// Contexts also serve as keys through IKeyAdapter; their Key is what Set uses to remove them
	/// from the dictionary.
	/// </summary>
	public class ObservableSet<TContext, TValue> : ObservableSetBase<TContext>
		where TContext : class, IContext, ISettableContext<TValue>, IKeyAdapter, new()
		where TValue : class
	{
		private readonly List<IContext> _contextsToDelete = new List<IContext>();
		private readonly List<IContext> _contextsToAdd = new List<IContext>();
		private readonly List<TValue> _missingValues = new List<TValue>();
		private readonly List<IContext> _cache = new List<IContext>();
		private readonly Func<TValue, Int64> _valAdapter;
		private readonly Func<TContext> _fabric;

		public ObservableSet( Func<TValue, Int64> valueAdapter, Func<TContext> fabric )
		{
			this._valAdapter = valueAdapter;
			this._fabric = fabric;
		}

		public ObservableSet( Func<TValue, Int64> valueAdapter )
		{
			this._valAdapter = valueAdapter;

			// With no factory given, contexts are built with their parameterless constructor.
			this._fabric = () => new TContext();
		}

		public override void Clear()
		{
			base.Clear();
			this._contextsToDelete.Clear();
			this._contextsToAdd.Clear();
			this._missingValues.Clear();
			this._cache.Clear();
		}

		/// <summary>
		/// Reconciles the contexts with the values. Example: with contexts for ids {1, 2} and
		/// values with ids {2, 3}, id 2 is updated, and the context that held id 1 is reset with
		/// the value for id 3 and stored under 3. Nothing is net added or removed, so Changed is
		/// not raised.
		/// </summary>
		public void Set( IEnumerable<TValue> values )
		{
			// A null sequence removes every context and reports all of them as removed.
			if ( values == null )
			{
				this._contextsToDelete.AddRange( this._contexts.Values );
				this._contexts.Clear();
			}
			else
			{
				// Every existing context starts out marked for deletion, and it is unmarked when
				// its id shows up among the values.
				this._contextsToDelete.AddRange( this._contexts.Values );

				foreach ( var val in values )
				{
					var id = this._valAdapter( val );
					IContext context;
					if ( this._contexts.TryGetValue( id, out context ) )
					{
						this._contextsToDelete.RemoveFast( context );
						var cx = ( TContext ) context;
						cx.Set( val );
					}
					else
					{
						this._missingValues.Add( val );
					}
				}

				foreach ( IContext context in this._contextsToDelete )
				{
					var cx = ( ( TContext ) context );
					this._contexts.Remove( cx.Key );
				}

				foreach ( TValue val in this._missingValues )
				{
					IContext context;
					// Contexts marked for deletion are reused before new ones are fetched. A
					// reused context stays live and is reported neither as added nor as removed.
					if ( this._contextsToDelete.Count > 0 )
					{
						var index = this._contextsToDelete.Count - 1;
						context = this._contextsToDelete[index];
						this._contextsToDelete.RemoveAt( index );
					}
					else
					{
						context = this.FetchContext();
						this._contextsToAdd.Add( context );
					}
					var cx = ( TContext ) context;
					cx.Set( val );
					this._contexts[this._valAdapter( val )] = context;
				}
			}
			this._missingValues.Clear();

			// No event fires when the result changed only contexts' data, not which contexts
			// exist.
			if ( this._contextsToAdd.Count == 0 && this._contextsToDelete.Count == 0 ) return;

			// New contexts are enabled before Changed is raised, and removed ones are disabled
			// only after it, so handlers still see removed contexts active.
			foreach ( var context in this._contextsToAdd ) context.Enable();
			this.Raise( this._contextsToAdd.Cast<TContext>(), this._contextsToDelete.Cast<TContext>() );
			foreach ( var context in this._contextsToDelete ) context.Disable();

			this._cache.AddRange( this._contextsToDelete );

			this._contextsToAdd.Clear();
			this._contextsToDelete.Clear();
		}

		/// <summary>
		/// Returns the most recently cached context, or the factory's result when the cache is
		/// empty.
		/// </summary>
		private TContext FetchContext()
		{
			if ( this._cache.Count == 0 )
			{
				return this._fabric();
			}
			var index = this._cache.Count - 1;
			var context = this._cache[index];
			this._cache.RemoveAt( index );
			context.Enable();
			return ( TContext ) context;
		}
	}
}
