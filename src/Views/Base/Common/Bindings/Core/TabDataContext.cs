/*
 * On Start, looks up a tabs context under the assigned DataContext along Path and adopts the tab
 * at TabIndex as its own context. It does nothing when no DataContext is assigned and logs an
 * error when the lookup is not a TabsContext.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using UnityEngine;

namespace Assets.Views.Base.Common.Bindings.Core {
public class TabDataContext : VariableDataContext {
	public DataContext DataContext;
	public BindingPath Path;

	public int TabIndex;

	public override bool HoldsContext {
		get { return false; }
	}

	protected void Start() {
		if (!DataContext)
			return;

		var found = ContextHelper.FindInnerContext(DataContext.Context, Path, null) as TabsContext;
		if (found == null) {
			Debug.LogError("Context not found");
		} else SetContext(found[TabIndex]);
	}
}
}
