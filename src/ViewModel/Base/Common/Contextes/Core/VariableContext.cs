/*
 * A context slot whose inner context can be swapped at runtime. The slot's enabled flag is passed
 * on to whichever value it holds, and a swap moves that flag from the old value to the new one.
 * After a swap, the dependent bindings are told to re-read the context.
 */
namespace Assets.ViewModel.Base.Common.Contextes.Core
{
    public class VariableContext<T> : VariableContext where T : class, IContext
    {
        private bool _enabled;
        private T _value;

        public VariableContext()
        {
        }

        /// <summary>
        /// The value is stored without being enabled; it is enabled only when the slot itself is
        /// enabled.
        /// </summary>
        public VariableContext(T value)
        {
            _value = value;
        }

        public VariableContext(T value, VariableContextChangeDelegate onChange) : this(value)
        {
            OnChange += onChange;
        }

        public sealed override IContext BaseValue
        {
            get { return _value; }
        }

        public T Value
        {
            get { return _value; }
        }

        public override bool Enabled
        {
            get { return _enabled; }
        }

        /// <summary>
        /// The guard makes repeated Enable calls do nothing, so the held value is never enabled
        /// twice.
        /// </summary>
        protected sealed override void EnableImpl()
        {
            if (_enabled) return;

            _enabled = true;

            if (_value != null) _value.Enable();
        }

        protected sealed override void DisableImpl()
        {
            if (!_enabled) return;

            _enabled = false;

            if (_value != null) _value.Disable();
        }

        public void SetValue(T value)
        {
            if (_value == value) return;

            // The bindings are collected before the value changes, so each one is tied to the
            // context it was built against.
            var bindings = GetDependenciesAndCleanup();

            // Swap order: old value off, new value on, then OnChange. Listeners therefore see the
            // new value already active when the slot is enabled.
            if (_enabled && _value != null) _value.Disable();

            _value = value;

            if (_enabled && _value != null) _value.Enable();

            InvokeOnChange();

            // The cast fails for bindings that are not UnityEngine.Object, so those are skipped.
            // Destroyed Unity objects also compare equal to null and are skipped.
            foreach (var binding in bindings)
                if (binding != null && binding as UnityEngine.Object != null)
                    binding.UpdateContext();
        }
    }
}
