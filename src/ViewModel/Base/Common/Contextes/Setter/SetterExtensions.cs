using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Common.Contextes.Setter
{
	/// <summary>
	/// Set with a user that fills the list with contexts of the list's own type.
	/// </summary>
	public static class SetterExtensions
	{
		public static void Set<TContext, TData>( this ContextList<TContext>.SetterAs<TData> setter, UserReadContext user )
			where TContext : class, IContext, ISettableContext2<TData>, new()
		{
			setter.Set<TContext>( user );
		}
	}
}
