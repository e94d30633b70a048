/*
 * Holds a building's context and its parent sector manager, runs subclass hooks when either
 * changes, and lets subclasses ask for bindings to be refreshed on the next context update.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Common.Misc;

namespace Assets.Views.Base.Controls.MainScene.Sector.Building
{
    public class SectorBuildingDataContext : NguiVariableDataContext
    {
        public ISectorManager ParentView { get; private set; }

        protected override bool UpdateBindingsOnContextUpdate
        {
            get { return _resetBindings; }
        }
        private bool _resetBindings;

        /// <summary>
        /// The parent changes only to a non-null, different value; a new context runs
        /// OnContextChanged before UpdateContext, and the parent hook runs last, after any context
        /// update.
        /// </summary>
        public void SetContext(IContext context, ISectorManager parentView)
        {
            var parentChanged = false;

            if (parentView != null && ParentView != parentView)
            {
                ParentView = parentView;
                parentChanged = true;
            }

            if (Context != context)
            {
                Context = context;
                OnContextChanged();

                UpdateContext();
            }

            if (parentChanged)
                OnParentViewChanged();
        }
        protected virtual void OnContextChanged()
        {
            
        }

        protected virtual void OnParentViewChanged()
        {
        }

        /// <summary>
        /// The flag stays set until EnableContext next runs, which clears it after the base work.
        /// </summary>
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
