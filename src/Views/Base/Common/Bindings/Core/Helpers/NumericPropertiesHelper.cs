using System;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.Views.Base.Common.Bindings.Core.Helpers {
public class NumericPropertiesHelper : PropertiesHelper<double> {
	private Func<double> _getter;
	private Action<double> _setter;

	public NumericPropertiesHelper() {
	}

	public override double GetValue() {
		if (_getter != null)
			return _getter();
		return 0;
	}

	public override void SetValue(double val) {
		if (_setter != null)
			_setter(val);
	}

	/// <summary>
	/// Tries an exact double first, then widens float and the integer types. Enums are read as int
	/// and bool as 1 or 0. If nothing matches, the getter stays null and GetValue returns 0.
	/// </summary>
	public override bool UpdateGetter(Property p) {
		_getter = null;

		if (TryCreateGetter(p, out _getter))
			return true;

		Func<float> res;
		if (TryCreateGetter(p, out res)) {
			_getter = () => res();
			return true;
		}

		Func<int> res2;
		if (TryCreateGetter(p, out res2)) {
			_getter = () => res2();
			return true;
		}

		if (p.GetNestedType().IsEnum) {
			_getter = () => (int)p.GetRawValue();
			return true;
		}

		Func<bool> res3;
		if (TryCreateGetter(p, out res3)) {
			_getter = () => res3() ? 1 : 0;
			return true;
		}

		Func<long> res4;
		if (TryCreateGetter(p, out res4)) {
			_getter = () => res4();
			return true;
		}

		Func<ulong> res5;
		if (TryCreateGetter(p, out res5)) {
			_getter = () => res5();
			return true;
		}

		Func<uint> res6;
		if (TryCreateGetter(p, out res6)) {
			_getter = () => res6();
			return true;
		}

		Func<short> res7;
		if (TryCreateGetter(p, out res7)) {
			_getter = () => res7();
			return true;
		}

		Func<ushort> res8;
		if (TryCreateGetter(p, out res8)) {
			_getter = () => res8();
			return true;
		}

		Func<sbyte> res9;
		if (TryCreateGetter(p, out res9)) {
			_getter = () => res9();
			return true;
		}

		Func<byte> res10;
		if (TryCreateGetter(p, out res10)) {
			_getter = () => res10();
			return true;
		}

		return false;
	}

	/// <summary>
	/// Writes back only to double, int or float properties. For any other type it returns false,
	/// and SetValue does nothing.
	/// </summary>
	public override bool UpdateSetter(Property p) {
		if (p == null || p is NotFoundProperty) {
			_setter = null;
			return false;
		}

		if (TryCreateSetter(p, out _setter)) {
			return true;
		}

		{
			Action<int> res;
			if (TryCreateSetter(p, out res)) {
				// The cast truncates toward zero, so 2.9 writes 2 and -2.9 writes -2.
				_setter = d => res((int)d);
				return true;
			}
		}

		{
			Action<float> res;
			if (TryCreateSetter(p, out res)) {
				_setter = d => res((float)d);
				return true;
			}
		}

		_setter = null;
		return false;
	}
}
}
