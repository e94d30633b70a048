/*
 * Variable data context that also remembers the ISectorManager holding it. SetContext updates the
 * parent when a different non-null one is given. Only if the context differs does it store the
 * context, run OnContextChanged and then UpdateContext. The parent hook runs last.
 * ResetBindingsCache makes UpdateBindingsOnContextUpdate report true until EnableContext next runs
 * and clears it.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;

namespace Assets.Views.NGUI.Controls.MainScene.Sector.Building
{
    public class SectorBuildingDataContext : VariableDataContext
    {
        private bool _resetBindings;
        
        public ISectorManager ParentView { get; private set; }

        protected override bool UpdateBindingsOnContextUpdate
        {
            get
            {
                return _resetBindings;
            }
        }
        
        public void SetContext(IContext context, ISectorManager parentView)
        {
            bool parentViewChanged = false;
            if (parentView != null && ParentView != parentView)
            {
                ParentView = parentView;
                parentViewChanged = true;
            }
            if (Context != context)
            {
                Context = context;
                // The hook runs before UpdateContext, so subclasses react to the new context
                // before the base class processes it.
                OnContextChanged();

                UpdateContext();
            }
            if (parentViewChanged)
            {
                OnParentViewChanged();
            }
        }
        
        protected virtual void OnContextChanged()
        {
        }

        protected virtual void OnParentViewChanged()
        {
        }

        protected void ResetBindingsCache()
        {
            _resetBindings = true;
        }
        
        protected override void EnableContext()
        {
            base.EnableContext();
            _resetBindings = false;
        }
    }
}
