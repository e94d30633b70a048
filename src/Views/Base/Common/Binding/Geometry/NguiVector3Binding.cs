/*
 * Base for bindings that carry a Vector3 property into the scene. Bind looks up the property at
 * Path; it keeps the property and subscribes to its OnChange only when the helper can build both a
 * getter and a setter. Otherwise the binding stays inactive. Each accepted change reads the vector
 * through the helper and passes it to the subclass's ApplyNewValue. SetVector3Value writes back
 * through the helper with _ignoreChanges raised, so any OnChange that arrives during that write is
 * skipped rather than applied back to the view.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Common.Binding.Core.Helpers;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.Geometry
{
    public abstract class NguiVector3Binding : NguiBinding
    {
        #region Fields
        private Property _property;
        private Vector3PropertyHelper _helper;
        private bool _ignoreChanges;
        #endregion

        #region Methods
        protected override void Unbind()
        {
            Unsubscribe(ref _property);
        }

        protected override void Bind()
        {
            var property = FindProperty(Path);
            if (property == null)
            {
                return;
            }
            _helper = new Vector3PropertyHelper();
            if (_helper.UpdateGetter(property) && _helper.UpdateSetter(property))
            {
                _property = property;
                property.OnChange += OnChange;
            }
        }

        protected void SetVector3Value(Vector3 val)
        {
            // The flag is set only for the duration of the write, and OnChange checks it. The get
            // and set helpers rely on _helper, which exists only after Bind has found a property.
            _ignoreChanges = true;
            _helper.SetValue(val);
            _ignoreChanges = false;
        }

        protected Vector3 GetVector3Value()
        {
            return _helper.GetValue();
        }

        protected override void OnChange()
        {
            if (_ignoreChanges)
            {
                return;
            }
            ApplyNewValue(GetVector3Value());
            base.OnChange();
        }
        #endregion

        protected abstract void ApplyNewValue(Vector3 val);
    }
}
