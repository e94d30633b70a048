/*
 * Turns a button on or off from a boolean property by giving both the ButtonHsv's isEnabled and
 * the BoxCollider's enabled flag the bound value, so true enables and false disables. OnAwake
 * falls back to the BoxCollider on the same GameObject when none is assigned, and it throws when
 * neither target exists.
 */
#region

using System;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings;
using Assets.Views.Base.Common.Bindings.Core;
using UnityEngine;
using StateController = Assets.Views.Base.Common.Buttons.StateController;

#endregion

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [Serializable]
    [AddComponentMenu("Braredex/Binding/Disable Button Binding")]
    public class DisableButtonBinding : BooleanBinding
    {
        #region Variables

        public BoxCollider Collider;

        private BoxCollider _boxCollider;
        private Buttons.ButtonHsv _hsvButton;

        #endregion

        #region Overrides of Binding

        protected override void OnAwake()
        {
            base.OnAwake();

            if (Collider == null)
            {
                Collider = GetComponent<BoxCollider>();
            }

            // ButtonHsv is only looked up on this GameObject; there is no inspector field for it.
            _hsvButton = GetComponent<Buttons.ButtonHsv>();

            if (Collider == null && _hsvButton == null)
            {
                throw new InvalidOperationException("DisableButtonBinding: Cannot find BoxCollider! (nothing to disable)");
            }
        }

        #endregion

        #region Overrides of BooleanBinding

        protected override void ApplyNewValue(bool newValue)
        {
            // Either target alone is enough; each one present is updated on its own.
            if (Collider == null && _hsvButton == null)
            {
                return;
            }

            if (_hsvButton != null)
            {
                _hsvButton.isEnabled = newValue;
            }
            if (Collider != null)
            {
                Collider.enabled = newValue;
            }
        }

        #endregion
    }
}
