/*
 * Sets the sibling UIWidget's Hsv from a string property holding up to three space-separated
 * numbers for hue, saturation and value. A null or empty string leaves the widget unchanged.
 */
#region

using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;

#endregion

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    public class HsvBinding : Binding
    {
        #region Variables

        private Property<string> _colorProperty;
        private UIWidget _widget;

        #endregion

        #region Overrides of Binding

        protected override void OnAwake()
        {
            _widget = GetComponent<UIWidget>();
        }

        protected override void Bind()
        {
            var property = FindProperty(Path);
            if (property == null)
            {
                return;
            }

            if (!property.TryGetProperty(out _colorProperty))
            {
                return;
            }

            property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref _colorProperty);
        }

        protected override void OnChange()
        {
            if (string.IsNullOrEmpty(_colorProperty.Value))
            {
                return;
            }

            var bf = new Vector3();
            var splitted = _colorProperty.Value.Split(' ');
            // Missing parts default to hue 0, saturation 1 and value 1, so "0.5 0.2" yields (0.5,
            // 0.2, 1). A part that fails to parse becomes 0, and that includes the empty piece
            // between two spaces. Parsing follows the current culture's number format.
            float.TryParse(splitted.Length < 1 ? "0" : splitted[0], out bf.x);
            float.TryParse(splitted.Length < 2 ? "1" : splitted[1], out bf.y);
            float.TryParse(splitted.Length < 3 ? "1" : splitted[2], out bf.z);

            _widget.Hsv = bf;

            base.OnChange();
        }

        #endregion
    }
}
