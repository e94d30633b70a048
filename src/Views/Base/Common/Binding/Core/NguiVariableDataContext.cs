/*
 * Data context whose IContext can be replaced at runtime. Each new context is pushed to the
 * bindings found under this object, which unbind when it is null and rebind otherwise.
 */
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Random = UnityEngine.Random;

namespace Assets.Views.Base.Common.Binding.Core
{
    public class NguiVariableDataContext : NguiDataContext
    {
        protected virtual bool UpdateBindingsOnContextUpdate { get { return false; } }

        private List<NguiBaseBinding> _bindings;

        public virtual void SetContext(IContext c)
        {
            // Setting the same context again is ignored unless a subclass forces binding updates.
            if (Context == c && !UpdateBindingsOnContextUpdate)
            {
                return;
            }
            Context = c;
            UpdateContext();
        }

        protected virtual void UpdateContext()
        {
            UpdateBindings();
            if (Context == null)
            {
                foreach (NguiBaseBinding binding in _bindings)
                {
                    binding.ResetContext();
                }
            }
            else
            {
                foreach (NguiBaseBinding binding in _bindings)
                {
                    binding.UpdateContext();
                }
            }
        }

        private void UpdateBindings()
        {
            // Child bindings, including inactive ones, are collected on first use; later calls
            // reuse that list unless UpdateBindingsOnContextUpdate asks for a fresh scan.
            bool needsRecreate = _bindings != null;
            if (_bindings == null)
            {
                _bindings = new List<NguiBaseBinding>();
            }
            if (!needsRecreate || UpdateBindingsOnContextUpdate)
            {
                _bindings.Clear();
                // Searches this object and all its descendants.
                GetComponentsInChildren(true, _bindings);
            }
        }
    }
}
