/*
 * Base for views bound to the global map context. On `Awake` it takes that context from the app
 * view model, and it routes enable, disable and destroy to overridable `Bind`, `Unbind` and
 * `OnDestroyed` hooks. Its lifecycle overrides are sealed, so subclasses extend it only through
 * these hooks.
 */
using Assets.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.Views.NGUI.Controls.MainScene.Map
{
    using Assets.ViewModel.Base;
    using Base.Common;

    public class GlobalMapBaseView : BaseView
    {
        public GlobalMapContext Context{ get; private set; }

        public sealed override bool HoldsContext
        {
            get{ return false; }
        }

        /// <summary>
        /// Both context properties are set before `base.Awake`, so the base sees the context.
        /// </summary>
        protected sealed override void Awake()
        {
            var cx = AppViewModel.MainScene.Context.GlobalMap;
            Context = cx;
            base.Context = cx;
            base.Awake();
            OnAwake();
        }

        protected sealed override void OnEnabled()
        {
            Bind();
        }

        protected sealed override void OnDisabled()
        {
            Unbind();
        }

        /// <summary>
        /// `Unbind` runs here as well as on disable, so overrides should tolerate a second call.
        /// </summary>
        protected sealed override void OnDestroy()
        {
            Unbind();
            OnDestroyed();
        }

        protected virtual void Bind()
        {
        }

        protected virtual void Unbind()
        {
        }

        protected virtual void OnAwake()
        {
        }

        protected virtual void OnDestroyed()
        {
        }
    }
}
