/*
 * Base view that ties a data context's lifetime to the component's. On enable it enables the
 * context, refreshes the app refresh queue, then calls the OnEnabled hook. On disable it disables
 * the context before calling OnDisabled, and each step is logged with the concrete type name.
 */
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Views.Base.Common.Bindings.Core;

namespace Assets.Views.Base.Common
{
    public abstract class BaseView : DataContext
    {
        /// <summary>
        /// One logger, created for BaseView and shared by all subclasses.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected virtual void OnEnabled()
        {

        }

        protected virtual void OnDisabled()
        {

        }

        protected virtual void Awake()
        {
            Log.Info(GetType().Name + " - Initialized");
        }

        private void OnEnable()
        {
            EnableContext();
            ViewModel.Base.AppViewModel.RefreshQueue.Refresh();
            OnEnabled();
            Log.Info(GetType().Name + " - Enabled");
        }

        private void OnDisable()
        {
            DisableContext();
            OnDisabled();
            Log.Info(GetType().Name + " - Disabled");
        }

        protected virtual void OnDestroy()
        {
            Log.Info(GetType().Name + " - Destroyed");
        }
    }
}
