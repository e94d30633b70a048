/*
 * Drives a UIWidget's alpha from a float property: Bind resolves Path and subscribes only when the
 * property exists and is a float, Unbind releases it, and each change copies the value onto
 * Widget.
 */
#region

using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;

#endregion

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Binding/Alpha Binding")]
    public class AlphaBinding : Binding
    {
        public UIWidget Widget;
        private Property<float> _property;

        #region Overrides of Binding

        protected override void Bind()
        {
            var property = FindProperty(Path);
            if (property == null)
            {
                return;
            }

            if (!property.TryGetProperty(out _property))
            {
                return;
            }

            property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref _property);
        }

        protected override void OnChange()
        {
            // _property converts implicitly to its float value; Widget must be assigned in the
            // inspector, since nothing here looks it up.
            Widget.alpha = _property;
        }

        #endregion
    }
}
