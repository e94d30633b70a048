/*
 * Reads any bound property as text through its raw value's ToString, with a null raw value giving
 * null, but writes only to properties whose element type is exactly string.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.Views.Base.Common.Bindings.Core.Helpers {
public class TextPropertiesHelper : PropertiesHelper<string> {
	private Func<string> _getter;
	private Action<string> _setter;

	public override bool UpdateGetter(Property p) {
		if (p == null) {
			_getter = null;
			return false;
		}

		// The closure keeps p and rereads the raw value on every GetValue, so it needs no rebuild
		// when the value changes.
		_getter = () => {
			var rawValue = p.GetRawValue();
			return rawValue != null ? rawValue.ToString() : null;
		};
		return true;
	}

	public override bool UpdateSetter(Property p) {
		return TryCreateSetter(p, out _setter);
	}

	public override string GetValue() {
		if (_getter != null)
			return _getter();
		return null;
	}

	public override void SetValue(string val) {
		if (_setter != null)
			_setter(val);
	}
}
}
