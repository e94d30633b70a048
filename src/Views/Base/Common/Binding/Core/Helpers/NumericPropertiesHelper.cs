using System;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.Views.Base.Common.Binding.Core.Helpers
{
    /// <summary>
    /// Reads any bound numeric, enum or bool property as a double, and writes back only to double,
    /// int or float properties.
    /// </summary>
    public class NumericPropertiesHelper : PropertiesHelper<double>
    {
        private Func<double> _getter;
        private Action<double> _setter;

        public override double GetValue()
        {
            return _getter != null ? _getter() : 0;
        }

        public override void SetValue(double val)
        {
            if (_setter != null)
            {
                _setter(val);
            }
        }

        /// <summary>
        /// Order matters: the first type whose getter can be built wins, so an exact double match
        /// is tried before the narrower types.
        /// </summary>
        public override bool UpdateGetter(Property p)
        {
            _getter = null;
            if (TryCreateGetter(p, out _getter))
            {
                return true;
            }
            Func<float> res;
            if (TryCreateGetter(p, out res))
            {
                _getter = () => res();
                return true;
            }
            Func<int> res2;
            if (TryCreateGetter(p, out res2))
            {
                _getter = () => res2();
                return true;
            }
            // Enums are read through the raw value and converted to double, so an enum property shows as
            // its underlying number.
            if (p.GetNestedType().IsEnum)
            {
                _getter = () => Convert.ToDouble(p.GetRawValue());
                return true;
            }
            Func<bool> res3;
            if (TryCreateGetter(p, out res3))
            {
                // A bool reads as 1 for true and 0 for false.
                _getter = () => res3() ? 1 : 0;
                return true;
            }
            Func<long> res4;
            if (TryCreateGetter(p, out res4))
            {
                _getter = () => res4();
                return true;
            }
            Func<ulong> res5;
            if (TryCreateGetter(p, out res5))
            {
                _getter = () => res5();
                return true;
            }
            Func<uint> res6;
            if (TryCreateGetter(p, out res6))
            {
                _getter = () => res6();
                return true;
            }
            Func<short> res7;
            if (TryCreateGetter(p, out res7))
            {
                _getter = () => res7();
                return true;
            }
            Func<ushort> res8;
            if (TryCreateGetter(p, out res8))
            {
                _getter = () => res8();
                return true;
            }
            Func<sbyte> res9;
            if (TryCreateGetter(p, out res9))
            {
                _getter = () => res9();
                return true;
            }
            Func<byte> res10;
            if (TryCreateGetter(p, out res10))
            {
                _getter = () => res10();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike the getter, NotFoundProperty is refused here, so an unresolved path can be read
        /// but never written.
        /// </summary>
        public override bool UpdateSetter(Property p)
        {
            if (p == null || p is NotFoundProperty)
            {
                _setter = null;
                return false;
            }
            if (TryCreateSetter(p, out _setter))
            {
                return true;
            }
            Action<int> res;
            if (TryCreateSetter(p, out res))
            {
                // The cast truncates toward zero, so 2.9 is stored as 2 and -2.9 as -2.
                _setter = d => res((int)d);
                return true;
            }
            Action<float> res2;
            if (TryCreateSetter(p, out res2))
            {
                _setter = d => res2((float)d);
                return true;
            }
            _setter = null;
            return false;
        }
    }
}
