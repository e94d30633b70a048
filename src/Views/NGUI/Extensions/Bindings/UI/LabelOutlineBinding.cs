/*
 * Toggles an outline on the UIText of the same GameObject from a boolean property: true selects
 * the Outline effect style, and false removes any effect.
 */
#region

using System;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.NGUI.Extensions.UI.Text;
using UnityEngine;
using StateController = Assets.Views.Base.Common.Buttons.StateController;
using UIText = Assets.Views.NGUI.Extensions.UI.Text.UIText;

#endregion

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [Serializable]
    [AddComponentMenu("Braredex/Binding/Label Outline Binding")]
    [RequireComponent(typeof (UIText))]
    public class LabelOutlineBinding : BooleanBinding
    {
        #region Variables
        
        private UIText _label;

        #endregion

        #region Overrides of Binding
        
        protected override void OnAwake()
        {
            base.OnAwake();

            _label = gameObject.GetComponent<UIText>();
        }

        #endregion

        #region Overrides of BooleanBinding

        protected override void ApplyNewValue(bool newValue)
        {
            // Changes that arrive before OnAwake has cached the label, or after it is gone, are
            // ignored.
            if (_label == null)
            {
                return;
            }

            _label.IText.EffectStyle = newValue ? UITextEffect.FontEffect.Outline : UITextEffect.FontEffect.None;
        }

        #endregion
    }
}
