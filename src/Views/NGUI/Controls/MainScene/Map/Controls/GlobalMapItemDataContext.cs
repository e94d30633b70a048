/*
 * A data context for global map items that keeps its GlobalMapItemsController and gives subclasses
 * two hooks. OnIntializing runs after Initialize stores the controller, and OnContextUpdated runs
 * after the base UpdateContext.
 */
using Assets.Views.Base.Common.Bindings.Core;

namespace Assets.Views.NGUI.Controls.MainScene.Map.Controls
{
    public class GlobalMapItemDataContext : VariableDataContext
    {
        #region Properties

        public GlobalMapItemsController Controller { get; private set; }

        #endregion

        #region Methods

        public void Initialize(GlobalMapItemsController controller)
        {
            Controller = controller;

            OnIntializing();
        }

        /// <summary>
        /// Sealed so that subclass work always runs after the base update has finished.
        /// </summary>
        protected sealed override void UpdateContext()
        {
            base.UpdateContext();

            OnContextUpdated();
        }

        /// <summary>
        /// Is called when updating of {Context}. Override this function instead of {UpdateContext}.
        /// </summary>
        protected virtual void OnContextUpdated()
        {

        }

        protected virtual void OnIntializing()
        {

        }

        #endregion
    }
}
