/*
 * Switches the enabled flag of the Collider or Behaviour named by Target from a boolean property.
 * The component is resolved once in OnAwake. While the GameObject is inactive the value is stored
 * in _newValue until OnEnabled hands it to the same one-frame-delayed coroutine that is used while
 * active.
 */
#region

using System;
using System.Collections;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings;
using Assets.Views.Base.Common.Bindings.Core;
using UnityEngine;

#endregion

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Binding/Component Activity Binding")]
    public class ComponentActivityBinding : BooleanBinding
    {
        #region Variables

        public Component Target;

        private Collider _collider;
        private Behaviour _behaviour;
        /// <summary>
        /// Null means nothing is waiting; a value means it still has to be applied.
        /// </summary>
        private bool? _newValue;

        #endregion

        #region Overrides of Binding

        protected override void OnAwake()
        {
            base.OnAwake();

            if (!FetchComponent())
            {
                // Target has to be a Collider or a Behaviour, because those are the types with an
                // enabled flag this class handles.
                throw new InvalidOperationException("ComponentActivityBinding: Cannot find Target!");
            }
        }

        protected override void OnEnabled()
        {
            if (_newValue == null)
            {
                return;
            }
            var value = _newValue.Value;
            // Cleared before the coroutine starts; the coroutine stores it again until its frame
            // wait is over.
            _newValue = null;
            StartCoroutine(ApplyNewValueCoroutine(value));
        }

        #endregion

        #region Overrides of BooleanBinding

        protected override void ApplyNewValue(bool newValue)
        {
            // A coroutine cannot start on an inactive GameObject, so the value is parked for
            // OnEnabled instead.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(ApplyNewValueCoroutine(newValue));
            }
            else
            {
                _newValue = newValue;
            }
        }

        #endregion

        protected IEnumerator ApplyNewValueCoroutine(bool newValue)
        {
            // Kept until applied, so a deactivation before the next frame still re-applies it.
            _newValue = newValue;

            yield return null;

            _newValue = null;

            // A Collider is checked separately because it is not a Behaviour; FetchComponent sets
            // only one of the two fields.
            if (_collider != null)
            {
                _collider.enabled = newValue;
                yield break;
            }

            if (_behaviour != null)
            {
                _behaviour.enabled = newValue;
            }
        }

        private bool FetchComponent()
        {
            var col = Target as Collider;
            if (col != null)
            {
                _collider = col;
                return true;
            }

            var beh = Target as Behaviour;
            if (beh != null)
            {
                _behaviour = beh;
                return true;
            }

            return false;
        }
    }
}
