/*
 * Copies a bound float onto several ProgressBarBehaviour bars, each shifted by its own offset.
 * Bind subscribes only when Progresses is set and the property is found. OnChange then writes the
 * value plus the offset to every holder that has a bar.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.UI;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.Bindings
{
    public class ProgressBinding : Binding
    {
        /// <summary>
        /// Holder <see cref="ProgressHolder"/> takes all needed data for progress bar update.
        /// </summary>
        [Serializable]
        public class ProgressHolder
        {
            public ProgressBarBehaviour ProgressBar;
            /// <summary>
            /// Added to the bound value, so 0.5 with an offset of -0.2 shows 0.3.
            /// </summary>
            public float ProgressBarOffset;
        }

        public ProgressHolder[] Progresses;

        // target
        // progress value
        private Property<float> _targetProperty;

        protected override void Bind()
        {
            // With no array at bind time nothing is subscribed, so an array assigned later has no
            // effect until Bind runs again.
            if (Progresses == null)
            {
                return;
            }

            _targetProperty = FindProperty<float>(Path);
            if (_targetProperty == null)
            {
                return;
            }
            _targetProperty.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            if (_targetProperty != null)
            {
                _targetProperty.OnChange -= OnChange;
            }
        }

        protected override void OnChange()
        {
            // base.OnChange runs before the property check, so it runs even when nothing is
            // written.
            base.OnChange();

            if (_targetProperty == null)
            {
                return;
            }

            foreach (var holder in Progresses)
            {
                // Null holders, and holders whose bar is missing or destroyed, are skipped without
                // stopping the loop.
                if (holder != null && holder.ProgressBar)
                {
                    holder.ProgressBar.Value = _targetProperty.Value + holder.ProgressBarOffset;
                }
            }
        }
    }
}
