/*
 * Binds one value of type T per path and keeps them in Values. Bind resolves each path, subscribes
 * to its changes and builds a helper, keeping _helpers and _properties aligned by index. OnChange
 * refreshes every slot, through the helper or a direct Property<T> read when no helper exists, and
 * then calls BaseOnChange. Unbind unsubscribes and clears everything.
 */
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;

namespace Assets.Views.Base.Common.Bindings.Core {
public abstract class MultiPropertiesBinding<T> : MultiBinding {
	protected T[] Values { get; private set; }
	protected readonly List<Property> _properties = new List<Property>();
	private readonly List<PropertiesHelper<T>> _helpers = new List<PropertiesHelper<T>>();

	protected override void Bind() {
		foreach (var path in Paths) {
			var property = FindProperty(path);
			// Missing properties are skipped, so Values indexes follow found properties rather
			// than Paths: three paths with the second missing give two values.
			if (property == null)
				continue;
			property.OnChange += OnChange;
			var helper = CreateHelper();
			if (helper != null) {
				helper.UpdateGetter(property);
			}
			// A null helper is still added so both lists stay aligned with Values.
			_helpers.Add(helper);
			_properties.Add(property);
		}
		// With nothing found, Values stays null and OnChange returns early.
		if (_helpers.Count > 0) {
			Values = new T[_helpers.Count];
		}
	}

	protected override void Unbind() {
		foreach (var property in _properties) {
			property.OnChange -= OnChange;
		}
		_properties.Clear();
		_helpers.Clear();
		Values = null;
	}

	protected override void OnChange() {
		if (Values == null)
			return;
		for (int i = 0; i < _helpers.Count; i++) {
			var helper = _helpers[i];
			if (helper != null) {
				Values[i] = helper.GetValue();
			} else {
				var typedProperty = _properties[i] as Property<T>;
				Values[i] = typedProperty == null ? default(T) : typedProperty.Value;
			}
		}
		BaseOnChange();
	}

	protected abstract PropertiesHelper<T> CreateHelper();
}
}
