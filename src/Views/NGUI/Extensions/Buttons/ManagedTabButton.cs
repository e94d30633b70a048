/*
 * Shows a tab's selected state in four ways: it tweens the label colour, switches the icon and
 * background StateControllers between Active and Normal, and fades a glow widget in or out.
 * Changing IsSelected drives SetState, and enabling re-applies the current selection instantly.
 * With HandleTouch on, pressing also lights the backgrounds, and releasing dims them unless the
 * tab is selected.
 */
using System;
using System.Collections.Generic;
using Assets.Views.Base.Common.Buttons;
using Assets.Views.NGUI.Extensions.UI.Text;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Buttons
{
    [AddComponentMenu("Braredex/UI/Controls/Managed Tab Button Script")]
    public class ManagedTabButton : BaseTabButton
    {
        public UIText Label;
        public float LabelAlphaTweenDuration = 0.3f;
        public Color LabelSelectedColor = new Color(1f, 0.6745098f, 0.47843137f);
        /// <summary>
        /// Captured from the label in Init, so a deselected tab returns to the label's authored
        /// colour.
        /// </summary>
        [NonSerialized] private Color _labelNormalColor = Color.white;
        public List<StateController> BackgroundSprites;
        public StateController IconSprite;
        public UIWidget GlowSprite;
        public bool HandleTouch;
        [NonSerialized] private bool _isInited;
        [NonSerialized] private bool _isSelected;

        public override bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    SetState(_isSelected);
                }
            }
        }

        protected virtual void Awake()
        {
            if (!_isInited)
            {
                Init();
            }
        }

        protected virtual void OnEnable()
        {
            if (_isInited)
            {
                // Applied instantly, so a tab that becomes visible shows its state without a fade.
                SetState(IsSelected, true);
            }
        }

        private void Init()
        {
            // Hides the glow at once, before anything is shown.
            RunAlpha(GlowSprite, false, 0, 0, true);
            if (Label != null)
                _labelNormalColor = Label.color;
            _isInited = true;
        }

        private void SetState(bool state, bool instant = false)
        {
            if (!_isInited)
            {
                Init();
            }
            // A disabled collider freezes the visuals, although IsSelected still stores the new
            // value.
            if (GetComponent<Collider>() != null && !GetComponent<Collider>().enabled)
            {
                return;
            }
            RunColor(Label, state, LabelSelectedColor, _labelNormalColor, instant);
            // IconSprite and BackgroundSprites are used without null checks, so both must be
            // assigned. Tweening is requested for every non-instant change.
            IconSprite.SetStateAndForceTweenState(state ? ChangableState.Active : ChangableState.Normal, !instant);
            foreach (var sprite in BackgroundSprites)
            {
                sprite.SetStateAndForceTweenState(state ? ChangableState.Active : ChangableState.Normal, !instant);
            }
            // Glow alpha goes to 1 when selected and to 0 otherwise.
            RunAlpha(GlowSprite, state, 1, 0, instant);
        }

        protected void OnPress(bool isPressed)
        {
            if (!HandleTouch) return;
            if (UICamera.currentTouch != null)
            {
                if (isPressed)
                {
                    foreach (var sprite in BackgroundSprites)
                    {
                        sprite.SetState(ChangableState.Active);
                    }
                }
                else if (!_isSelected)
                {
                    foreach (var sprite in BackgroundSprites)
                    {
                        sprite.SetState(ChangableState.Normal);
                    }
                }
            }
        }

        private void RunColor(UIWidget widget, bool state, Color selected, Color def, bool instant)
        {
            if (widget != null)
            {
                var endColor = state ? selected : def;
                // Label colour tweens share LabelAlphaTweenDuration with the glow fade.
                var tween = TweenColor.Begin(widget.gameObject, LabelAlphaTweenDuration, endColor);
                // Instant mode jumps the tween to its end value and disables it, so the end value
                // is set immediately.
                if (instant)
                {
                    tween.value = tween.to;
                    tween.enabled = false;
                }
            }
        }

        private void RunAlpha(UIWidget widget, bool state, float selected, float def, bool instant)
        {
            if (widget != null)
            {
                var endAlpha = state ? selected : def;
                TweenAlpha tween = TweenAlpha.Begin(widget.gameObject, LabelAlphaTweenDuration, endAlpha);
                if (instant)
                {
                    tween.value = tween.to;
                    tween.enabled = false;
                }
            }
        }
    }
}
