/*
 * Lays out one chat-style message bubble. Bind looks up the author flag, message and time
 * properties, and subscribes OnChange to message changes and to resizes of LayoutWidget. Each
 * change runs ResetSize before the base handler. ResetSize sets the pivot side, picks a label
 * width from the layout width and the text length, writes both labels, and then sizes every anchor
 * target around the message label. If LayoutWidget, TimeLabel or MessageLabel is unassigned, Bind
 * only logs a warning and subscribes to nothing.
 */
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.NGUI.Extensions.UI.Text;
using UnityEngine;

namespace Assets.Views.Controls.Bindings
{
    [AddComponentMenu("Braredex/Mail/Dialog Message Binding")]
    public class DialogMessageBinding : Binding
    {
        /// <summary>
        /// Messages with at least this many characters get the wide multiplier, and shorter ones
        /// get the narrow one. For example, 49 characters uses 0.45 and 50 uses 0.75.
        /// </summary>
        private const int MinTextLenght = 50;

        /// <summary>
        /// Padding added in UpdateSprites to the message label width and to the layout height.
        /// </summary>
        private const int WidthOffset = 24;
        private const int HeightOffset = 24;

        /// <summary>
        /// These are fractions of the LayoutWidget width. A width of 400 gives a label width of 180
        /// for short text and 300 for long text.
        /// </summary>
        private const float MinWidthMultiplier = 0.45f;
        private const float MaxWidthMultiplier = 0.75f;

        public BindingPath Message;
        public BindingPath Time;
        public BindingPath Npc;

        public UIText TimeLabel;
        public UIText MessageLabel;
        public UIWidget LayoutWidget;

        /// <summary>
        /// When set, Bind also reads the Npc property, and ResetSize switches the message label
        /// between an outline effect and no effect.
        /// </summary>
        public bool UseOutlineFonNPCMsg = false;

        public List<UIWidget> UpdateAnchorTargets;

        private Property<bool> _isAuthor;
        private Property<bool> _isNpc;
        private Property<string> _message;
        private Property<string> _time;

        protected override void RegisterPaths()
        {
            base.RegisterPaths();
            RegisterPath(ref Message);
            RegisterPath(ref Time);
            RegisterPath(ref Npc);
        }


        protected override void Bind()
        {
            if (LayoutWidget == null
                || TimeLabel == null
                || MessageLabel == null)
            {
                Debug.LogWarning("Missing some property for DialogMessageBinding!");
                return;
            }

            // The main Path carries the author flag, which decides which side the bubble is pinned
            // to.
            _isAuthor = FindProperty<bool>(Path);
            _message = FindProperty<string>(Message);
            _time = FindProperty<string>(Time);

            if (UseOutlineFonNPCMsg)
            {
                _isNpc = FindProperty<bool>(Npc);
            }

            if (_message != null)
            {
                _message.OnChange += OnChange;
            }

            // A resize of the layout also reruns ResetSize, because the label widths are derived
            // from the layout width.
            LayoutWidget.OnSizeChanged += OnChange;
        }

        protected override void Unbind()
        {
            if (_message != null)
            {
                _message.OnChange -= OnChange;
            }

            LayoutWidget.OnSizeChanged -= OnChange;
        }

        protected override void OnChange()
        {
            // Resizing comes first, so the base handler runs with the labels already holding the
            // new text and size.
            ResetSize();
            base.OnChange();
        }

        private void ResetSize()
        {
            if (_isAuthor == null
                || _message == null || _message.Value == null
                || TimeLabel == null
                || MessageLabel == null)
            {
                return;
            }

            var w = LayoutWidget.width;

            // Author messages pivot at the top-right corner, and all other messages at the
            // top-left.
            LayoutWidget.pivot = _isAuthor.Value ? UIWidget.Pivot.TopRight : UIWidget.Pivot.TopLeft;
            if (UseOutlineFonNPCMsg)
            {
                MessageLabel.IText.EffectStyle = _isNpc ? UITextEffect.FontEffect.Outline : UITextEffect.FontEffect.None;
            }
             
            var textWidth = _message.Value.Length >= MinTextLenght 
                ? Mathf.RoundToInt(w * MaxWidthMultiplier)
                : Mathf.RoundToInt(w * MinWidthMultiplier);

            TimeLabel.text = _time.Value;
            MessageLabel.text = _message.Value;
            MessageLabel.SetDimensions(textWidth, MessageLabel.height);
            TimeLabel.SetDimensions(textWidth, TimeLabel.height);
            
            UpdateSprites();
        }

        private void UpdateSprites()
        {          
            // Each target gets the same size, the message label width plus 24 by the layout height
            // plus 24. These values are read after the labels were resized in ResetSize.
            foreach (var target in UpdateAnchorTargets)
            {
                var newWidth = MessageLabel.width + WidthOffset;
                var newHeight = LayoutWidget.height + HeightOffset;

                target.SetDimensions(newWidth, newHeight);
                target.UpdateAnchors();
            }
        }
    }
}
