/*
 * Component that carries an IContext for bindings to find; BaseBinding collects these from a
 * binding's object and its ancestors. Enabling and disabling reach the context only when
 * HoldsContext is true and a context is set.
 */
using System.Diagnostics.CodeAnalysis;
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Views.Base.Common.Bindings.Core
{
    public abstract class DataContext : MonoBehaviour
    {
        public IContext Context { get; protected set; }

        public bool ContextEnabled
        {
            get
            {
                return Context != null && Context.Enabled;
            }
        }

        /// <summary>
        /// Overriding this to return false keeps EnableContext and DisableContext from touching the
        /// context.
        /// </summary>
        public virtual bool HoldsContext
        {
            get
            {
                return true;
            }
        }

        protected virtual void EnableContext()
        {
            if (HoldsContext && Context != null)
            {
                Context.Enable();
            }
        }

        [ExcludeFromCodeCoverage]
        protected void DisableContext()
        {
            if (HoldsContext && Context != null)
            {
                Context.Disable();
            }
        }
    }
}
