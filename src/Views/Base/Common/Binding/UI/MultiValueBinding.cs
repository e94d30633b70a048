/*
 * Picks one entry from the serialized Values list according to a bound view-model property and
 * hands it to the subclass through SetNewValue. Bind resolves the property at Path as either an
 * int index or a bool toggle and subscribes OnChange to it. OnChange maps that property to a list
 * index, falling back to OutOfRangeCaseIndex for bad int values, then applies the entry and calls
 * BaseOnChange.
 */
using System;
using System.Collections.Generic;
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Common.Binding.Core.Helpers;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.Views.Base.Common.Binding.UI
{
    public abstract class MultiValueBinding<TValue> : NguiBinding
    {
        public int OutOfRangeCaseIndex;
        public List<TValue> Values;

        protected Property<int> IndexProperty;
        protected Property<bool> ToggleProperty;
        
        protected abstract void SetNewValue(TValue value);

        protected override void Bind()
        {
            Property prop = FindProperty(Path);
            if (prop == null)
                return;

            // The bool cast is only tried when the int cast fails, and if neither type matches, no
            // handler is attached.
            if (!PropertiesHelper.TryGetProperty(prop, out IndexProperty) &&
                !PropertiesHelper.TryGetProperty(prop, out ToggleProperty))
                return;

            prop.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref IndexProperty);
            Unsubscribe(ref ToggleProperty);
        }

        protected override void OnChange()
        {
            // With no resolved property or no list, nothing is applied and BaseOnChange is not
            // called.
            if ((IndexProperty == null && ToggleProperty == null) || Values == null)
                return;

            int index;

            if (IndexProperty != null)
            {
                index = IndexProperty.Value;

                // Example: with three Values, an index of 5 is replaced by OutOfRangeCaseIndex,
                // and if that is also outside 0..2, the next check throws.
                if ((index < 0) || (index >= Values.Count))
                    index = OutOfRangeCaseIndex;

                if ((index < 0) || (index >= Values.Count))
                    throw new IndexOutOfRangeException(string.Format("IndexProperty is out of range! [value={0}] [count={1}]",
                        index, Values.Count));
            }
            else if (ToggleProperty != null)
            {
                // True selects Values[1] and false selects Values[0], so a toggle binding needs at
                // least two values, or the list access below throws.
                index = ToggleProperty.Value ? 1 : 0;

                if ((index < 0) || (index >= 2))
                    index = 1;

                if ((index < 0) || (index >= 2))
                    throw new IndexOutOfRangeException(
                        string.Format("ToggleProperty is out of range! [value={0}] [count={1}]",
                            index, Values.Count));
            }
            else
            {
                throw new NullReferenceException("IndexProperty and ToggleProperty are nulls");
            }

            SetNewValue(Values[index]);
            BaseOnChange();
        }
    }
}
