/*
 * Adapts a bound property of several numeric-like types to one double-valued reader and writer.
 * UpdateGetter tries element types in a fixed order (double, float, int, enum, bool, long, ulong,
 * uint, short, ushort, sbyte, byte) and wraps the first exact match in a delegate that widens to
 * double. UpdateSetter accepts only double, int or float and narrows on write. GetValue and
 * SetValue go through whichever delegates were last built, giving 0 or doing nothing when none
 * matched.
 */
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

	public override bool UpdateGetter(Property p) {
		_getter = null;

		if (TryCreateGetter(p, out _getter))
			return true;

		Func<float> floatGetter;
		if (TryCreateGetter(p, out floatGetter)) {
			_getter = () => floatGetter();
			return true;
		}

		Func<int> intGetter;
		if (TryCreateGetter(p, out intGetter)) {
			_getter = () => intGetter();
			return true;
		}

		// Enums get no typed getter; the raw boxed value is cast to int and then widened to
		// double.
		if (p.GetNestedType().IsEnum) {
			_getter = () => (int)p.GetRawValue();
			return true;
		}

		Func<bool> boolGetter;
		if (TryCreateGetter(p, out boolGetter)) {
			// Booleans read as 1 for true and 0 for false.
			_getter = () => boolGetter() ? 1 : 0;
			return true;
		}

		Func<long> longGetter;
		if (TryCreateGetter(p, out longGetter)) {
			_getter = () => longGetter();
			return true;
		}

		Func<ulong> ulongGetter;
		if (TryCreateGetter(p, out ulongGetter)) {
			_getter = () => ulongGetter();
			return true;
		}

		Func<uint> uintGetter;
		if (TryCreateGetter(p, out uintGetter)) {
			_getter = () => uintGetter();
			return true;
		}

		Func<short> shortGetter;
		if (TryCreateGetter(p, out shortGetter)) {
			_getter = () => shortGetter();
			return true;
		}

		Func<ushort> ushortGetter;
		if (TryCreateGetter(p, out ushortGetter)) {
			_getter = () => ushortGetter();
			return true;
		}

		Func<sbyte> sbyteGetter;
		if (TryCreateGetter(p, out sbyteGetter)) {
			_getter = () => sbyteGetter();
			return true;
		}

		Func<byte> byteGetter;
		if (TryCreateGetter(p, out byteGetter)) {
			_getter = () => byteGetter();
			return true;
		}

		return false;
	}

	/// <summary>
	/// A missing or unresolved property clears the setter, so later SetValue calls are silently
	/// dropped.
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
			Action<int> intSetter;
			if (TryCreateSetter(p, out intSetter)) {
				// The C# double-to-int cast truncates toward zero, so 2.9 is written as 2 and -2.9
				// as -2.
				_setter = d => intSetter((int)d);
				return true;
			}
		}

		{
			Action<float> floatSetter;
			if (TryCreateSetter(p, out floatSetter)) {
				// Narrowing to float can lose precision on large or finely fractional values.
				_setter = d => floatSetter((float)d);
				return true;
			}
		}

		_setter = null;
		return false;
	}
}
}
