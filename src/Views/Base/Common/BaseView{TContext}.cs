/*
 * Gives each view a fresh TContext in the sealed Awake, before base logging, and exposes it typed.
 * A context set through SetNewContext must be a TContext, or the Context getter throws on the
 * cast.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings;
using Assets.Views.Base.Common.Bindings.Core;

namespace Assets.Views.Base.Common
{
    public abstract class BaseView<TContext> : BaseView where TContext : IContext, new()
    {
        public new TContext Context
        {
            get
            {
                return (TContext) base.Context;
            }
        }

        protected sealed override void Awake()
        {
            base.Context = new TContext();
            base.Awake();
        }

        protected void SetNewContext(IContext context)
        {
            base.Context = context;
        }
    }
}
