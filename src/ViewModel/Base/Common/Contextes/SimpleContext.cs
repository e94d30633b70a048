/*
 * A context with an enabled flag and child contexts, without refresh handling. Enabling sets the
 * flag, runs OnEnabled, and then enables the children. Disabling does the reverse: children first,
 * then OnDisabled.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Common.Contextes
{
    public abstract class SimpleContext : Context
    {
        private bool _enabled;
        private readonly ContextChildren _children;

        protected SimpleContext()
        {
            _children = new ContextChildren(this);
        }

        protected virtual void OnEnabled()
        {
        }

        protected virtual void OnDisabled()
        {
        }

        protected virtual void EnableChildren()
        {
            _children.Enable();
        }

        protected virtual void DisableChildren()
        {
            _children.Disable();
        }

        public sealed override bool Enabled => _enabled;

        /// <summary>
        /// The guards make repeated Enable or Disable calls do nothing, so the hooks and the
        /// children never see two enables or two disables in a row.
        /// </summary>
        protected sealed override void EnableImpl()
        {
            if (_enabled) return;

            _enabled = true;

            OnEnabled();
            EnableChildren();
        }

        protected sealed override void DisableImpl()
        {
            if (!_enabled) return;

            _enabled = false;

            DisableChildren();
            OnDisabled();
        }
    }
}
