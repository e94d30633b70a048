/*
 * Base for bindings that pick one entry from Values using either an int or a bool property at Path
 * and pass it to SetNewValue in the subclass. Bind subscribes only if the property is one of those
 * two types. OnChange turns the property into an index and calls SetNewValue.
 */
using System;
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;

namespace Assets.Views.Base.Common.Bindings.UI
{
    public abstract class MultiValueBinding<TValue> : Core.Binding
    {
        public int OutOfRangeCaseIndex;
        public List<TValue> Values;

        protected Property<int> IndexProperty;
        protected Property<bool> ToggleProperty;


        protected override void Bind()
        {
            Property property = FindProperty(Path);
            if (property == null)
            {
                return;
            }

            // The int form is tried first; the bool form is tried only when the property isn't an
            // int.
            if (!PropertiesHelper.TryGetProperty(property, out IndexProperty) &&
                !PropertiesHelper.TryGetProperty(property, out ToggleProperty))
            {
                return;
            }

            property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref IndexProperty);
            Unsubscribe(ref ToggleProperty);
        }

        protected override void OnChange()
        {
            if ((IndexProperty == null && ToggleProperty == null) || Values == null)
            {
                return;
            }

            int value;
            if (IndexProperty != null)
            {
                value = IndexProperty.Value;
                // Example: with three Values and OutOfRangeCaseIndex 0, an index of 5 or -1
                // selects Values[0]. If OutOfRangeCaseIndex is itself outside 0..2, an
                // IndexOutOfRangeException is thrown.
                if (value < 0 || value >= Values.Count)
                {
                    value = OutOfRangeCaseIndex;
                }
                if (value < 0 || value >= Values.Count)
                {
                    throw new IndexOutOfRangeException(string.Format("IndexProperty is out of range! [value={0}] [count={1}]", value, Values.Count));
                }
            }
            else if (ToggleProperty != null)
            {
                // False maps to Values[0] and true to Values[1], so a list bound to a bool needs
                // at least two entries.
                value = ToggleProperty.Value ? 1 : 0;
                if (value < 0 || value >= 2)
                {
                    value = 1;
                }
                if (value < 0 || value >= 2)
                {
                    throw new IndexOutOfRangeException(string.Format("ToggleProperty is out of range! [value={0}] [count={1}]", value, Values.Count));
                }
            }
            else
            {
                throw new NullReferenceException("IndexProperty and ToggleProperty are nulls");
            }

            SetNewValue(Values[value]);

            BaseOnChange();
        }

        protected abstract void SetNewValue(TValue value);
    }
}
