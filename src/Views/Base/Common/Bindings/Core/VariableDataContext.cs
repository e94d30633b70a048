/*
 * Data context whose context can be replaced at runtime. SetContext ignores a repeat of the same
 * context unless UpdateBindingsOnContextUpdate is true, then pushes the change to child bindings:
 * each is reset for a null context and updated otherwise.
 */
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.Views.Base.Common.Bindings.Core {
public class VariableDataContext : DataContext {
	protected virtual bool UpdateBindingsOnContextUpdate {
		get { return false; }
	}

	public virtual void SetContext(IContext c) {
		if (Context == c && !UpdateBindingsOnContextUpdate)
			return;
		Context = c;
		UpdateContext();
	}

	protected virtual void UpdateContext() {
		UpdateBindings();
		if (Context == null) {
			foreach (var binding in _bindings) {
				binding.ResetContext();
			}
		} else {
			foreach (var binding in _bindings) {
				binding.UpdateContext();
			}
		}
	}

	/// <summary>
	/// Child bindings, including those on inactive objects, are collected on first use and cached,
	/// and gathered again on each update only when UpdateBindingsOnContextUpdate is true.
	/// </summary>
	private void UpdateBindings() {
		var hasBindings = _bindings != null;
		if (_bindings == null) {
			_bindings = new List<BaseBinding>();
		}
		if (!hasBindings || UpdateBindingsOnContextUpdate) {
			_bindings.Clear();
			GetComponentsInChildren(true, _bindings);
		}
	}

	private List<BaseBinding> _bindings;
}
}
