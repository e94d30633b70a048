/*
 * Drives an IStateSetter on the same object from a numeric bound property. Bind subscribes only
 * when the setter exists, the property is found and a numeric getter can be built, so OnChange
 * runs only on a usable pair. Each change converts the value to int and passes it as the new
 * state.
 */
using System.Collections;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Animations;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;

namespace Assets.Views.Base.Common.Bindings
{
    public class AnimationStateBinding : Core.Binding
    {
        private Property _property;
        private NumericPropertiesHelper _numericHelper;
        private IStateSetter _animationSetter;
        
        protected override void OnAwake()
        {
            // Looked up once; without a setter, Bind does nothing.
            _animationSetter = GetComponent(typeof (IStateSetter)) as IStateSetter;
        }

        protected override void Bind()
        {
            if (_animationSetter == null)
            {
                return;
            }

            _property = FindProperty(Path);
            if (_property == null)
            {
                return;
            }

            _numericHelper = new NumericPropertiesHelper();
            if (!_numericHelper.UpdateGetter(_property))
            {
                return;
            }

            _property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref _property);
            // Clearing the helper turns any late OnChange into a no-op.
            _numericHelper = null;
        }

        protected override void OnChange()
        {
            if (_numericHelper == null || _animationSetter == null)
            {
                return;
            }

            UpdateState();

            base.OnChange();
        }

        IEnumerator StartAnimation()
        {
            yield return null;
            UpdateState();
        }

        private void UpdateState()
        {
            var state = (int)_numericHelper.GetValue();
            _animationSetter.SetState(state);
        }
    }
}
