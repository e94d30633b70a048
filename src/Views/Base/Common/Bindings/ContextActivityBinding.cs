/*
 * Disables a bound inner context while this binding is disabled and re-enables it afterwards.
 * OnDisable disables the target only if it was enabled, and remembers that it did so. OnEnabled
 * restores the target unless the bool signal at SignalPath changed in the meantime, which marks
 * the state as reset; both flags clear on every enable.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;

namespace Assets.Views.Base.Common.Bindings
{
    public class ContextActivityBinding : Core.Binding
    {
        public BindingPath SignalPath;

        private IContext _target;
        private Property<bool> _signal;
        private bool _reseted;
        private bool _originalEnabled;

        protected override void RegisterPaths()
        {
            base.RegisterPaths();
            RegisterPath(ref SignalPath);
        }

        protected override void Bind()
        {
            _target = ContextHelper.FindInnerContext(GetContext(Path), Path, this);
            _signal = FindProperty<bool>(SignalPath);
            if (_signal != null)
            {
                _signal.OnChange += OnChange;
            }
        }

        protected override void Unbind()
        {
            _target = null;
            Unsubscribe(ref _signal);
        }

        /// <summary>
        /// Any signal change, whatever its value, counts as a reset if it arrives while this
        /// binding is disabled.
        /// </summary>
        protected override void OnChange()
        {
            if (!enabled)
            {
                _reseted = true;
            }
            base.OnChange();
        }

        protected void OnDisable()
        {
            if (_target == null || !_target.Enabled)
                return;
            _originalEnabled = true;
            _target.Disable();
        }

        protected override void OnEnabled()
        {
            if (_target != null && !_reseted && _originalEnabled)
            {
                _target.Enable();
            }
            _reseted = false;
            _originalEnabled = false;
        }
    }
}
