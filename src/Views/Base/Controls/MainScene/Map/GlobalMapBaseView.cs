/*
 * Base for global map views that use the main scene's shared global map context instead of holding
 * their own. Awake sets that context on both this class and BaseView before base.Awake runs, then
 * calls OnAwake. Enabling calls Bind, while disabling or destroying calls Unbind. The lifecycle
 * overrides are sealed, so subclasses work through the four virtual hooks.
 */
using Assets.Views.Base.Common;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.Views.Base.Controls.MainScene.Map
{
    public class GlobalMapBaseView : BaseView
    {
        public GlobalMapContext Context { get; private set; }

        public sealed override bool HoldsContext { get { return false; } }

        protected sealed override void Awake()
        {
            base.Context = Context = AppViewModel.MainScene.Context.GlobalMap;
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
