/*
 * Drives a tab button's selected look by tweening the label colour, switching the icon and
 * background StateControllers between Normal and Active, and fading a glow widget in or out. The
 * IsSelected setter forwards only real changes to SetState. Init captures the label's starting
 * colour and hides the glow; it runs from Awake or from the first SetState, whichever comes first.
 * OnEnable reapplies the current state without animation. When HandleTouch is set, OnPress gives
 * the backgrounds temporary press feedback.
 */
using System;
using System.Collections.Generic;

using Assets.Dependencies.NGUI.Scripts.UI;
using Assets.Views.Base.Common.Animations.Tweens;

using UnityEngine;

namespace Assets.Views.Base.Common.Buttons
{
    [AddComponentMenu("Braredex/UI/Controls/Managed Tab Button Script")]
    public class ManagedTabButton : BaseTabButton
    {
        #region Fields

        public UITextAdapter Label;
        public List<StateController> BackgroundSprites;
        public StateController IconSprite;
        public UIWidget GlowSprite;
        /// <summary>
        /// When false, OnPress ignores all presses.
        /// </summary>
        public bool HandleTouch;

        /// <summary>
        /// Used as the duration of both the label colour tween and the glow alpha tween.
        /// </summary>
        public float LabelAlphaTweenDuration = 0.3f;
        /// <summary>
        /// Color takes 0..1 floats, so each byte value is divided by 255.
        /// </summary>
        public Color LabelSelectedColor = new Color(255/255f, 172/255f, 122/255f);

        [NonSerialized]
        private bool _isInited;
        [NonSerialized]
        private bool _isSelected;
        [NonSerialized]
        private Color _labelNormalColor = Color.white;

        #endregion

        #region Properties

        public override bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Assigning the current value does nothing, so running tweens are not restarted.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    SetState(_isSelected);
                }
            }
        }

        #endregion

        #region Unity Events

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
                // Snaps the visuals to the stored state so they match again after re-enabling;
                // skipped until Init has run.
                SetState(IsSelected, true);
            }
        }
        #endregion
        #region Privates

        private void Init()
        {
            // Selected and default values are both 0, so the glow starts fully transparent, set
            // instantly.
            RunAlpha(GlowSprite, false, 0, 0, true);

            if (Label != null)
            {
                _labelNormalColor = Label.color;
            }
            
            _isInited = true;
        }

        private void SetState(bool state, bool instant = false)
        {
            if (!_isInited)
            {
                Init();
            }
            // A disabled collider blocks the visual update, but the setter has already stored
            // _isSelected, so the look can lag the flag until a later SetState, such as the one in
            // OnEnable.
            if (GetComponent<Collider>() != null && !GetComponent<Collider>().enabled)
            {
                return;
            }

            RunColor(Label, state, LabelSelectedColor, _labelNormalColor, instant);

            // The second argument asks for animation, so it is the inverse of instant.
            IconSprite.SetStateAndForceTweenState(state ? ChangableState.Active : ChangableState.Normal, !instant);
            foreach (var sprite in BackgroundSprites)
            {
                sprite.SetStateAndForceTweenState(state ? ChangableState.Active : ChangableState.Normal, !instant);
            }

            RunAlpha(GlowSprite, state, 1, 0, instant);
        }

		protected void OnPress(bool isPressed)
        {
            if (!HandleTouch)
            {
                return;
            }

			// Feedback is applied only while NGUI reports a current touch.
			if (UICamera.currentTouch != null)
			{
			    if (isPressed)
                {
					foreach (var sprite in BackgroundSprites)
                    {
						sprite.SetState(ChangableState.Active);
                    }
                }
			    else
			    {
			        // On release a selected tab keeps its Active backgrounds; only an unselected
			        // tab returns them to Normal.
			        if (!_isSelected)
			        {
                        foreach (var sprite in BackgroundSprites)
                        {
                            sprite.SetState(ChangableState.Normal);
                        }
			        }
			    }
            }
        }

        private void RunColor(UIWidget widget, bool state, Color selected, Color def, bool instant)
        {
            if (widget != null)
            {
                var targetValue = state ? selected : def;
                var tween = TweenColor.Begin(widget.gameObject, LabelAlphaTweenDuration, targetValue);

                // Jumps straight to the target and disables the tween, so no animation plays.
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
                var targetValue = state ? selected : def;
                var tween = TweenAlpha.Begin(widget.gameObject, LabelAlphaTweenDuration, targetValue);

                if (instant)
                {
                    tween.value = tween.to;
                    tween.enabled = false;
                }
            }
        }
        #endregion
    }
}
