/*
 * Keeps an ordered list of view-model contexts in step with a sequence of data items, matching
 * them by position. A setter (the SetterAs struct, or the extension methods that build one)
 * supplies a creator and an updater and calls InternalSet. InternalSet reuses the context at each
 * index, makes or recycles contexts for surplus items, and trims surplus contexts from the end.
 * Changes are collected in pending lists and then published in a fixed order: updated, added,
 * removed, then the count. Removed contexts are disabled and parked in a cache, and later
 * additions take from that cache before calling the creator.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

using Assets.Dependencies.Utility;

namespace Assets.ViewModel.Base.Common.Contextes.Core
{
	/// <summary>
	/// Each change is raised twice: once through the typed UpdatedT, AddedT and RemovedT events,
	/// and once through the base class's IContext-typed notifications.
	/// </summary>
	public class ContextList<TContext> : ContextList, IEnumerable<TContext>
		where TContext : class, IContext
	{
		/// <summary>
		/// Live contexts in data order; index i always holds the context last updated with the i-th
		/// data item.
		/// </summary>
		private readonly List<TContext> _list = new List<TContext>();
		/// <summary>
		/// Disabled contexts removed earlier, kept for reuse; created lazily on first use.
		/// </summary>
		private List<TContext> _cache;
		/// <summary>
		/// Pending change lists, filled during one InternalSet or Clear and emptied by the matching
		/// Purge method; each is created lazily by InitList.
		/// </summary>
		private List<TContext> _removing;
		private List<TContext> _adding;
		private List<TContext> _updating;
		/// <summary>
		/// Re-entrancy flag: a Set issued from inside an update or change handler is silently
		/// ignored while an earlier Set is still running.
		/// </summary>
		private bool _running;
		private ChangedDelegateT _updatedT;
		private ChangedDelegateT _addedT;
		private ChangedDelegateT _removedT;

		public ContextList()
 		{
		}

		/// <summary>
		/// Subscribing and unsubscribing lock on this instance through
		/// MethodImplOptions.Synchronized; raising the event takes no lock.
		/// </summary>
		public event ChangedDelegateT UpdatedT
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this._updatedT += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this._updatedT -= value; }
		}

		public event ChangedDelegateT AddedT
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this._addedT += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this._addedT -= value; }
		}

		public event ChangedDelegateT RemovedT
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this._removedT += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this._removedT -= value; }
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		/// <summary>
		/// A read-only wrapper over the live list, so it reflects later changes rather than a
		/// snapshot.
		/// </summary>
		public ReadOnlyCollection<TContext> List { get { return this._list.AsReadOnly(); } }

		public override Int32 Count { get { return this._list.Count; } }

		/// <summary>
		/// Out-of-range indexes give null instead of throwing, so callers must check the result.
		/// </summary>
		public override IContext this[Int32 index] { get { return index < 0 || index >= this._list.Count ? null : this._list[index]; ; } }

		/// <summary>
		/// Reconciles the list with datas by position. The creator is only consulted when the cache
		/// is empty, and the updater is called for every item, both reused and new.
		/// </summary>
		private void InternalSet<TData>( IEnumerable<TData> datas, CreatorDelegate creator, UpdaterDelegate<TContext, TData> updater )
		{
			if ( this._running ) return;
			this._running = true;
			try
			{

			// A null sequence clears the list and publishes a count of zero instead of failing.
			if ( datas == null )
			{
				this.Clear();
				this.CountProperty.Set( this._list.Count );
				this._running = false;
				return;
			}

			Int32 i = 0;
			foreach ( var data in datas )
			{
				TContext context;
				// Example: with 3 contexts and 5 items, indexes 0–2 are reused and go into
				// _updating, and items 3 and 4 get new or cached contexts that go into _adding.
				if ( i >= this._list.Count )
				{
					context = this.GetTContext( creator );
					AddToList( ref this._adding, context );
					this._list.Add( context );
				}
				else
				{
					context = this._list[i];
					AddToList( ref this._updating, context );
				}
				// The updater runs before PurgeAdding enables a new context, so a context is
				// filled with its data before Enable and before any Added handler sees it.
				this.UpdateContext( context, data, updater );
				i++;
			}

			// Removes surplus contexts from the end. Example: with 3 contexts and 1 item, i is 1,
			// so indexes 2 and then 1 are queued for removal, and index 0 stays.
			for ( Int32 l; ( l = this._list.Count ) > i; )
			{
				AddToList( ref this._removing, this._list[l - 1] );
				this._list.RemoveAt( l - 1 );
			}

			// Subscribers always see updates before additions and additions before removals; the
			// count is published last, after all three.
			this.PurgeUpdating();
			this.PurgeAdding();
			this.PurgeRemoving();

			this.CountProperty.Set( this._list.Count );
			}
			finally
			{
				this._running = false;
			}
		}

		/// <summary>
		/// Disables every context, raises the removal events and moves the contexts into the cache.
		/// Clear does not update CountProperty; InternalSet does that after calling it.
		/// </summary>
		public void Clear()
		{
			AddToList( ref this._removing, this._list );
			this._list.Clear();
			this.PurgeRemoving();
		}

		private void UpdateContext<TData>( TContext cx, TData data, UpdaterDelegate<TContext, TData> updater )
		{
			updater( cx, data );
		}

		protected void RaiseUpdatedT( SmartIEnumerable<TContext> updated )
		{
			RaiseT( this._updatedT, updated );
		}

		protected void RaiseAddedT( SmartIEnumerable<TContext> added )
		{
			RaiseT( this._addedT, added );
		}

		protected void RaiseRemovedT( SmartIEnumerable<TContext> removed )
		{
			RaiseT( this._removedT, removed );
		}

		/// <summary>
		/// Skips the call when the event has no subscribers.
		/// </summary>
		private static void RaiseT( ChangedDelegateT e, SmartIEnumerable<TContext> updated )
		{
			if ( e != null )
			{
				e( updated );
			}
		}

		public IEnumerator<TContext> GetEnumerator()
		{
			return this._list.GetEnumerator();
		}

		protected override IEnumerable<IContext> GetContexts()
		{
			return AsIEnumerable( this._list );
		}

		/// <summary>
		/// Creates the list the first time it is needed, which is why the pending lists and the
		/// cache can start out null.
		/// </summary>
		private static void InitList( ref List<TContext> list )
		{
			if ( list == null ) list = new List<TContext>();
		}

		private static void AddToList( ref List<TContext> list, TContext cx )
		{
			InitList( ref list );
			list.Add( cx );
		}

		private static void AddToList( ref List<TContext> list, IEnumerable<TContext> cxs )
		{
			InitList( ref list );
			list.AddRange( cxs );
		}

		private void PurgeRemoving()
		{
			InitList( ref this._removing );
			if ( this._removing.Count == 0 ) return;

			// Removed contexts are disabled before the removal events are raised, so handlers
			// receive contexts that are already inactive.
			foreach ( var cx in this._removing ) cx.Disable();

			this.RaiseRemovedT( SmartIEnumerable.Make( this._removing ) );
			this.RaiseRemoved( new SmartIEnumerable<IContext>( AsIEnumerable( this._removing ) ) );

			// Only removed contexts feed the cache; contexts that are updated or added are never
			// placed in it.
			this._cache.AddRange( this._removing );
			this._removing.Clear();
		}

		private void PurgeAdding()
		{
			InitList( ref this._adding );
			if ( this._adding.Count == 0 ) return;

			foreach ( var cx in this._adding ) cx.Enable();

			this.RaiseAddedT( SmartIEnumerable.Make( this._adding ) );
			this.RaiseAdded( new SmartIEnumerable<IContext>( AsIEnumerable( this._adding ) ) );

			this._adding.Clear();
		}

		private void PurgeUpdating()
		{
			InitList( ref this._updating );
			if ( this._updating.Count == 0 ) return;

			this.RaiseUpdatedT( SmartIEnumerable.Make( this._updating ) );
			this.RaiseUpdated( new SmartIEnumerable<IContext>( AsIEnumerable( this._updating ) ) );

			this._updating.Clear();
		}

		/// <summary>
		/// Takes the most recently cached context first (last in, first out). A recycled context
		/// still holds its previous data until the updater runs on it.
		/// </summary>
		private TContext GetTContext( CreatorDelegate creator )
		{
			InitList( ref this._cache );
			if ( this._cache.Count == 0 )
			{
				return creator();
			}

			var index = this._cache.Count - 1;
			var cx = this._cache[index];
			this._cache.RemoveAt( index );
			return cx;
		}

		private static IEnumerable<IContext> AsIEnumerable( IEnumerable<TContext> list )
		{
			return list.Select( c => ( IContext ) c );
		}

		public delegate TContext CreatorDelegate();
		public delegate void UpdaterDelegate<in TDContext, in TData>( TDContext cx, TData data )
			where TDContext : TContext;
		public delegate void UpdaterDelegate2<in TDContext, in TData>( TDContext cx, Model.Base.Gameplay.UserReadContext user, TData data )
			where TDContext : TContext;
		public delegate void ChangedDelegateT( SmartIEnumerable<TContext> changed );

		/// <summary>
		/// Binds a list to a data sequence so that a Set overload can choose the context type, the
		/// creator and the updater. Every overload ends in InternalSet.
		/// </summary>
		public struct SetterAs<TData>
		{
			private readonly ContextList<TContext> _list;
			private readonly IEnumerable<TData> _data;

			public SetterAs( ContextList<TContext> list, IEnumerable<TData> data )
			{
				this._list = list;
				this._data = data;
			}

			/// <summary>
			/// Uses the default creator (a parameterless constructor) and an updater that calls
			/// ISettableContext.Set on each context.
			/// </summary>
			public void Set<TDContext>()
				where TDContext : ISettableContext<TData>, TContext, new()
			{
				this._list.InternalSet( this._data, CreateContext<TDContext>, Updater<TDContext> );
			}

			public void Set<TDContext>( CreatorDelegate creator )
				where TDContext : ISettableContext<TData>, TContext, new()
			{
				if ( creator == null ) throw new ArgumentNullException( "creator" );

				this._list.InternalSet( this._data, creator, Updater<TDContext> );
			}

			/// <summary>
			/// The typed updater is wrapped so that it matches the list's untyped updater
			/// signature. A context from the creator that is not a TDContext makes the cast in the
			/// wrapper throw.
			/// </summary>
			public void Set<TDContext>( CreatorDelegate creator, UpdaterDelegate<TDContext, TData> updater )
				where TDContext : ISettableContext<TData>, TContext, new()
			{
				if ( creator == null ) throw new ArgumentNullException( "creator" );
				if ( updater == null ) throw new ArgumentNullException( "updater" );

				this._list.InternalSet( this._data, creator, new UpdaterStub<TDContext>( updater ).Stub );
			}

			/// <summary>
			/// The user object is captured in UpdaterStub2 and passed to every
			/// ISettableContext2.Set call.
			/// </summary>
			public void Set<TDContext>( Model.Base.Gameplay.UserReadContext user )
				where TDContext : ISettableContext2<TData>, TContext, new()
			{
				this._list.InternalSet( this._data, CreateContext2<TDContext>, new UpdaterStub2<TDContext>( Updater2, user ).Stub );
			}

			public void Set<TDContext>( Model.Base.Gameplay.UserReadContext user, CreatorDelegate creator )
				where TDContext : ISettableContext2<TData>, TContext, new()
			{
				if ( creator == null ) throw new ArgumentNullException( "creator" );

				this._list.InternalSet( this._data, creator, new UpdaterStub2<TDContext>( Updater2, user ).Stub );
			}

			public void Set<TDContext>( Model.Base.Gameplay.UserReadContext user, CreatorDelegate creator, UpdaterDelegate2<TDContext, TData> updater )
				where TDContext : ISettableContext2<TData>, TContext, new()
			{
				if ( creator == null ) throw new ArgumentNullException( "creator" );
				if ( updater == null ) throw new ArgumentNullException( "updater" );

				this._list.InternalSet( this._data, creator, new UpdaterStub2<TDContext>( updater, user ).Stub );
			}

			/// <summary>
			/// For the class-typed contexts that these constraints allow, default(TDContext) is
			/// null, so in that case a new TDContext is built.
			/// </summary>
			private static TContext CreateContext<TDContext>()
				where TDContext : ISettableContext<TData>, TContext, new()
			{
				TDContext cx = default( TDContext );
				return cx != null ? cx : new TDContext();
			}

			private static TContext CreateContext2<TDContext>()
				where TDContext : ISettableContext2<TData>, TContext, new()
			{
				TDContext cx = default( TDContext );
				return cx != null ? cx : new TDContext();
			}

			private static void Updater<TDContext>( TContext cx, TData data )
				where TDContext : ISettableContext<TData>, TContext
			{
				(( TDContext ) cx).Set( data );
			}

			private static void Updater2<TDContext>( TDContext cx, Model.Base.Gameplay.UserReadContext user, TData data )
				where TDContext : ISettableContext2<TData>, TContext
			{
				cx.Set( user, data );
			}

			/// <summary>
			/// Adapts a delegate typed on the derived context to UpdaterDelegate&lt;TContext,
			/// TData&gt; by casting each context on the way in.
			/// </summary>
			private class UpdaterStub<TDContext>
				where TDContext : ISettableContext<TData>, TContext
			{
				private readonly UpdaterDelegate<TDContext, TData> _updater;

				public UpdaterStub( UpdaterDelegate<TDContext, TData> updater )
				{
					this._updater = updater;
				}

				public void Stub( TContext cx, TData data )
				{
					this._updater( ( TDContext ) cx, data );
				}
			}

			/// <summary>
			/// Like UpdaterStub, and it also holds the user object so that the three-argument
			/// updater fits the two-argument signature.
			/// </summary>
			private class UpdaterStub2<TDContext>
				where TDContext : ISettableContext2<TData>, TContext
			{
				private readonly UpdaterDelegate2<TDContext, TData> _updater;
				private readonly Model.Base.Gameplay.UserReadContext _user;

				public UpdaterStub2( UpdaterDelegate2<TDContext, TData> updater, Model.Base.Gameplay.UserReadContext user )
				{
					this._updater = updater;
					this._user = user;
				}

				public void Stub( TContext cx, TData data )
				{
					this._updater( ( TDContext ) cx, this._user, data );
				}
			}
		}
	}

	/// <summary>
	/// Shortcuts for lists whose element type is itself the settable context, so no separate
	/// context type has to be named.
	/// </summary>
	public static class ContextListSetterExtensions
	{
		public static void Set<TContext, TData>( this ContextList<TContext> list, IEnumerable<TData> data )
			where TContext : class, IContext, ISettableContext<TData>, new()
		{
			GetSetter( list, data ).Set<TContext>();
		}

		public static void Set<TContext, TData>( this ContextList<TContext> list, Model.Base.Gameplay.UserReadContext user, IEnumerable<TData> data )
			where TContext : class, IContext, ISettableContext2<TData>, new()
		{
			GetSetter( list, data ).Set<TContext>( user );
		}

		/// <summary>
		/// Builds a SetterAs so that callers can pick a derived context type, a creator or an
		/// updater.
		/// </summary>
		public static ContextList<TContext>.SetterAs<TData> GetSetter<TContext, TData>( this ContextList<TContext> list, IEnumerable<TData> data )
			where TContext : class, IContext
		{
			return new ContextList<TContext>.SetterAs<TData>( list, data );
		}
	}
}
