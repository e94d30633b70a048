/*
 * Drives an NGUI slider from an integer view-model property by mapping the count onto a
 * piecewise-linear curve. Bind looks up the property by Path and subscribes OnChange, and Unbind
 * detaches it. Each change either reads a control point from the table or interpolates between the
 * two neighbouring keys.
 */
using System.Collections.Generic;

using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;


namespace Assets.Views.NGUI.Controls.Bindings {

    /*===========================================================================*/
    public class ViralityProgressBinding : Binding {

		#region Fields

        public UISlider Slider;

        private Property<int> _targetProperty;
        /// <summary>
        /// Keys are counts and values are slider fractions. The interpolation divisors in OnChange
        /// (5, 5, 10, 25) equal the gaps between the keys 5, 10, 15, 25 and 50, so adding or moving
        /// a key means editing both this table and those branches.
        /// </summary>
        private readonly Dictionary<int, float> _controlPoints = new Dictionary<int, float> {
            { 0, 0.00f },
            { 1, 0.04f },
            { 2, 0.09f },
            { 3, 0.14f },
            { 4, 0.20f },
            { 5, 0.25f },
            { 10, 0.37f },
            { 15, 0.50f },
            { 25, 0.69f },
            { 50, 1.00f },
        };
		#endregion

		#region Protected

        protected override void Bind() {
            // Without a slider there is nothing to drive, so no handler is attached.
            if (Slider == null) {
                return;
            }
            _targetProperty = FindProperty<int>(Path);
            if (_targetProperty == null) {
                return;
            }

            // A property found here is subscribed at once, so a non-null _targetProperty is the
            // condition Unbind tests before detaching.
            _targetProperty.OnChange += OnChange;
        }

        protected override void Unbind() {
            if (_targetProperty != null) {
                _targetProperty.OnChange -= OnChange;
            }
        }

        /// <summary>
        /// Exact keys read the table directly. A count of 7 gives 0.25 + 2 * (0.37 - 0.25) / 5 =
        /// 0.298, and 30 gives 0.69 + 5 * 0.31 / 25 = 0.752. Counts above 50 fill the slider;
        /// negative counts match no branch, so the slider keeps its previous value.
        /// </summary>
        protected override void OnChange() {
            base.OnChange();
            if (_targetProperty == null) {
                return;
            }
            // Every dictionary key is listed as a case, so the lookup below never misses. Any
            // other value falls through to the interpolation branches.
            switch (_targetProperty.Value) {
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 10:
                case 15:
                case 25:
                case 50:
                    Slider.value = _controlPoints[_targetProperty.Value];
                    break;
                default:
                    if (_targetProperty.Value > 5 && _targetProperty.Value < 10) {
                        // Takes the offset from the lower key, times the segment rise over its
                        // width, plus the lower key's value. For example, 8 gives 3 * 0.12 / 5 +
                        // 0.25 = 0.322.
                        Slider.value = (_targetProperty.Value - 5) * (_controlPoints[10] - _controlPoints[5]) / 5.0f + _controlPoints[5];
                    }
                    else if (_targetProperty.Value > 10 && _targetProperty.Value < 15) {
                        Slider.value = (_targetProperty.Value - 10) * (_controlPoints[15] - _controlPoints[10]) / 5.0f + _controlPoints[10];
                    }
                    else if (_targetProperty.Value > 15 && _targetProperty.Value < 25) {
                        Slider.value = (_targetProperty.Value - 15) * (_controlPoints[25] - _controlPoints[15]) / 10.0f + _controlPoints[15];
                    }
                    else if (_targetProperty.Value > 25 && _targetProperty.Value < 50) {
                        Slider.value = (_targetProperty.Value - 25) * (_controlPoints[50] - _controlPoints[25]) / 25.0f + _controlPoints[25];
                    }
                    else if (_targetProperty.Value > 50) {
                        Slider.value = _controlPoints[50];
                    }

                    break;
            }

        }

		#endregion

	}
}
