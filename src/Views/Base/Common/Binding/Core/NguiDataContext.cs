/*
 * Base component that holds the IContext that bindings below it in the hierarchy resolve against.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.Core
{
    public abstract class NguiDataContext : MonoBehaviour
    {
        public IContext Context { get; protected set; }
        
        /// <summary>
        /// False whenever no context is assigned.
        /// </summary>
        public bool ContextEnabled { get { return Context != null && Context.Enabled; } }

        /// <summary>
        /// Subclasses returning false make EnableContext and DisableContext leave the context's
        /// state untouched.
        /// </summary>
        public virtual bool HoldsContext { get { return true; } }

        protected virtual void EnableContext()
        {
            if (HoldsContext && Context != null)
            {
                Context.Enable();
            }
        }

        protected void DisableContext()
        {
            if (HoldsContext && Context != null)
            {
                Context.Disable();
            }
        }
    }
}
