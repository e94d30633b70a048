using System.Collections.Generic;

namespace Assets.ViewModel.Base.Common.Contextes.Core
{
    /// <summary>
    /// Untyped side of VariableContext&lt;T&gt;: the bindings that read through the holder and the
    /// change event raised when the held context is swapped.
    /// </summary>
    public abstract class VariableContext : Context
    {
        private List<IBinding> _dependencies = new List<IBinding>();

        public event VariableContextChangeDelegate OnChange;

        public abstract IContext BaseValue { get; }

        public void Enable()
        {
            EnableImpl();
        }

        public void Disable()
        {
            DisableImpl();
        }

        /// <summary>
        /// Null and already-registered bindings are ignored.
        /// </summary>
        public void AddBindingDependency(IBinding binding)
        {
            if (binding == null || _dependencies.Contains(binding)) return;

            _dependencies.Add(binding);
        }

        /// <summary>
        /// Forgets the registered bindings without telling them.
        /// </summary>
        public void ClearBindingDependencies()
        {
            _dependencies.Clear();
        }

        /// <summary>
        /// Hands back the registered bindings and forgets them; a binding registers again when it
        /// reads through the holder once more.
        /// </summary>
        protected List<IBinding> GetDependenciesAndCleanup()
        {
            var result = _dependencies;
            _dependencies = new List<IBinding>();
            return result;
        }

        protected void InvokeOnChange()
        {
            if (OnChange != null) OnChange();
        }
    }
}
