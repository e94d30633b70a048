/*
 * Applies one bound boolean to a list of objects. It runs the base activity binding once per entry
 * and points ActivityTarget at each entry in turn through _currentIndex. The subclass with states
 * flips the value for every target whose States entry is true, so those objects get the opposite
 * of the bound value.
 */
#region Using Directives

using System.Collections.Generic;

using Assets.Views.Base.Common.Binding.Core;

using UnityEngine;

#endregion

namespace Assets.Views.Base.Common.Binding.UI.Activity
{
    public class ActivityExternalMultiBinding : ActivityBaseBinding
    {
        #region Fields

        public List<GameObject> Targets;

        /// <summary>
        /// Index of the target that the base binding is currently handling. ApplyNewValue steps it
        /// across the list.
        /// </summary>
        private int _currentIndex = -1;

        #endregion

        #region Properties

        protected override GameObject ActivityTarget
        {
            get
            {
                // Yields null when the list is missing or empty, or when the index is past its
                // end.
                return Targets == null || Targets.Count == 0 || _currentIndex >= Targets.Count ? null : Targets[_currentIndex];
            }
        }

        #endregion

        #region Methods

        protected override void ApplyNewValue(bool newValue)
        {
            if (Targets == null || Targets.Count == 0)
            {
                return;
            }
            _currentIndex = 0;
            while (_currentIndex < Targets.Count)
            {
                // XOR with the per-target flag: a bound true with NeedInvert true gives that
                // target false, and a bound false gives it true.
                base.ApplyNewValue(newValue ^ NeedInvert(_currentIndex));
                _currentIndex++;
            }
            // Left at 0 after the loop, so ActivityTarget points at the first target between
            // updates.
            _currentIndex = 0;
        }

        protected virtual bool NeedInvert(int index)
        {
            return false;
        }

        #endregion
    }

    public class ActivityExternalMultiBindingWithStates : ActivityExternalMultiBinding
    {
        #region Fields

        public List<bool> States;

        #endregion

        #region Methods

        /// <summary>
        /// Indexes outside States mean no inversion. With three targets and States [true], only the
        /// first target is inverted.
        /// </summary>
        protected override bool NeedInvert(int index)
        {
            if (index < 0 || States.Count <= index)
            {
                return false;
            }
            return States[index];
        }

        #endregion
    }
}
