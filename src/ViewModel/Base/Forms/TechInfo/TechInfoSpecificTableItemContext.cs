/*
 * Holds one row of a technology info table: a property name with its current and next values. Set
 * copies the three fields of a plain State object into the matching observable properties.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Forms.TechInfo
{
	public class TechInfoSpecificTableItemContext : SimpleContext, ISettableContext<TechInfoSpecificTableItemContext.State>
	{
		public readonly StringProperty PropertyName = new StringProperty();

		public readonly IntProperty Current = new IntProperty();

		public readonly IntProperty Next = new IntProperty();

		public TechInfoSpecificTableItemContext()
		{
		}

		public void Set(TechInfoSpecificTableItemContext.State state)
		{
			this.PropertyName.Set(state.PropertyName);
			this.Current.Set(state.Current);
			this.Next.Set(state.Next);
		}

		/// <summary>
		/// A plain data carrier, so callers can build a row without touching the properties. Its
		/// fields start as null or zero.
		/// </summary>
		public class State
		{
			public string PropertyName;

			public int Current;

			public int Next;

			public State()
			{
			}
		}
	}
}
