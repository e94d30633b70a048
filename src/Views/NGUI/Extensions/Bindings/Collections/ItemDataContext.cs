/*
 * Holds the context for one collection child. SetContext ignores a repeat of the current context
 * unless forced, either by argument or through ForceBindingsUpdate. Otherwise it stores the
 * context, runs UpdateContext and then executes the BaseLayout on this GameObject, which Awake
 * looks up.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.NGUI.Extensions.Layouts;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.Collections
{
	public class ItemDataContext : VariableDataContext
	{
		/// <summary>
		/// Позиция элемена в списке
		/// </summary>
		public int Index { get; set; }

		public void SetIndex(int index)
		{
			Index = index;
		}

		public bool ForceBindingsUpdate;
		protected override bool UpdateBindingsOnContextUpdate { get { return ForceBindingsUpdate; } }
		private bool _contextDirty;

		private BaseLayout _layout;

		protected void Awake()
		{
			_layout = GetComponent<BaseLayout>();			
		}

		public override void SetContext(IContext c)
		{
			// The one-argument form forces only when ForceBindingsUpdate is set.
			SetContext(c, UpdateBindingsOnContextUpdate);
		}

		public void SetContext(IContext c, bool force)
		{
			if (Context == c && !force)
				return;

			Context = c;
			UpdateContext();

            if (_layout != null)
                _layout.Execute();
		}

		protected virtual void OnEnable()
		{
			if (_contextDirty)
			{
				UpdateContext();
				_contextDirty = false;
			}
		}
	}
}
