/*
 * Binds a list of paths to an array of values of one type. Bind resolves each path, subscribes to
 * its changes and keeps a helper and the property at the same index in two parallel lists.
 * OnChange refreshes every entry of Values from those and then raises the processed event. Unbind
 * detaches and clears everything and leaves Values null.
 */
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Binding.Core.Helpers;
using Random = UnityEngine.Random;

namespace Assets.Views.Base.Common.Binding.Core
{
    public abstract class NguiMultiPropertiesBinding<T> : NguiMultiBinding
    {
        protected T[] Values { get; private set; }

        protected readonly List<Property> _properties = new List<Property>();
        private readonly List<PropertiesHelper<T>> _helpers = new List<PropertiesHelper<T>>();

        protected abstract PropertiesHelper<T> CreateHelper();

        protected override void Bind()
        {
            foreach (BindingPath path in Paths)
            {
                Property p = FindProperty(path);

                // Unresolved paths are skipped, so Values indexes follow the found properties, not
                // Paths: with paths a, b and c and b missing, Values[1] holds c.
                if (p == null)
                {
                    continue;
                }

                p.OnChange += OnChange;

                PropertiesHelper<T> helper = CreateHelper();
                if (helper != null)
                {
                    // The result is not checked; a helper that matched nothing returns its
                    // fallback value, such as 0 for numbers.
                    helper.UpdateGetter(p);
                }

                // Added even when null, to keep both lists aligned by index.
                _helpers.Add(helper);
                _properties.Add(p);
            }

            if (_helpers.Count > 0)
            {
                // Stays null when nothing resolved, which makes OnChange return without raising
                // the event.
                Values = new T[_helpers.Count];
            }
        }

        protected override void Unbind()
        {
            foreach (Property p in _properties)
            {
                p.OnChange -= OnChange;
            }

            _properties.Clear();
            _helpers.Clear();
            Values = null;
        }

        protected override void OnChange()
        {
            if (Values == null)
            {
                return;
            }

            for (int i = 0; i < _helpers.Count; i++)
            {
                PropertiesHelper<T> helper = _helpers[i];
                if (helper != null)
                {
                    Values[i] = helper.GetValue();
                }
                else
                {
                    // Without a helper, the property is read directly and gives default(T) if its
                    // type differs.
                    var p = _properties[i] as Property<T>;
                    Values[i] = p == null ? default(T) : p.Value;
                }
            }

            BaseOnChange();
        }
    }
}
