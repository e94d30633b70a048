/*
 * Applies an integer, chosen from several bound values, as the font size of the UITextAdapter on
 * this object.
 */
using System;
using Assets.Dependencies.NGUI.Scripts.UI;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.UI.Text
{
    [AddComponentMenu("Braredex/Bindings/Multi Font Size Binding")]
    public class MultiFontSizeBinding : MultiValueBinding<int>
    {
        protected UITextAdapter LabelReciver;
        /// <summary>
        /// Reset is Unity's editor callback, so the label is also found when the component is added
        /// in the editor.
        /// </summary>
        protected void Reset()
        {
            LabelReciver = gameObject.GetComponent<UITextAdapter>();
        }

        protected override void OnAwake()
        {
            // Throws on awake when no adapter is present, yet SetNewValue still checks for null
            // before use.
            LabelReciver = gameObject.GetComponent<UITextAdapter>();
            if (LabelReciver == null)
                throw new NullReferenceException("LabelReciver == null");
        }

        protected override void SetNewValue(int value)
        {
            if (LabelReciver == null) return;

            LabelReciver.fontSize = value;
        }
    }
}
