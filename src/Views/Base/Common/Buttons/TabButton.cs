/*
 * Drives a tab button's selected look by tweening the label colour, the HSV of the icon and each
 * background sprite, and the alpha of a glow sprite. Init records the normal label colour, the
 * icon HSV and one HSV per background sprite, and hides the glow. SetState then tweens each part
 * between those recorded values and the selected ones. The IsSelected setter forwards only real
 * changes. OnEnable snaps to the current state without animation. With HandleTouch, OnPress
 * highlights the backgrounds while pressed and restores them on release unless the tab is
 * selected.
 */
using System;
using System.Collections.Generic;
using Assets.Views.Base.Common.Animations.Tweens;

using UnityEngine;

namespace Assets.Views.Base.Common.Buttons
{
    [AddComponentMenu("Braredex/UI/Controls/Tab Button Script")]
    public class TabButton : BaseTabButton
    {
        #region Fields

        public UIWidget Label;
        public List<UISprite> BackgroundSprites;
        public UISprite IconSprite;
        public UISprite GlowSprite;
        public bool HandleTouch;

        public float AnimationDuration = 0.3f;
        public Color LabelSelectedColor = new Color(255/255f, 172/255f, 122/255f);
        /// <summary>
        /// Icon HSV tweened to when selected; when deselected it returns to the value captured in
        /// Init.
        /// </summary>
        public Vector3 IconSelectedHsv = new Vector3(0, 1.2f, 1.2f);
        public Vector3 BackgroundSelectedHsv = new Vector3(0, 1.2f, 1.2f);

        [NonSerialized]
        private bool _isInited;
        [NonSerialized]
        private bool _isSelected;

        [NonSerialized]
        private Color _labelNormalColor = Color.white;
        [NonSerialized]
        private Vector3 _iconNormalHsv = UIGeometry.HSVzero;
        /// <summary>
        /// Holds one entry per BackgroundSprites element, in the same order. SetState and OnPress
        /// index it by position, so the sprite list must not grow after Init.
        /// </summary>
        [NonSerialized]
        private List<Vector3> _backgroundNormalHsv = new List<Vector3>();

        #endregion

        #region Properties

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
                // Instant reapply keeps the visuals in step with the stored state after
                // re-enabling; skipped until Init has run.
                SetState(IsSelected, true);       
            }
        }
        #endregion
        #region Privates

        private void Init()
        {
            // Both targets are 0, so the glow starts hidden, set instantly.
            RunAlpha(GlowSprite, false, 0, 0, true);

            if (Label != null)
            {
                _labelNormalColor = Label.color;
            }
            if (IconSprite != null)
            {
                _iconNormalHsv = IconSprite.Hsv;
            }

            // BackgroundSprites must be assigned here, since it is enumerated without a null
            // check.
            foreach(var sprite in BackgroundSprites)
            {
                // A null sprite still gets an entry so the indices stay aligned with
                // BackgroundSprites.
                _backgroundNormalHsv.Add(sprite != null ? sprite.Hsv : UIGeometry.HSVzero);
            }

            _isInited = true;
        }

        private void SetState(bool state, bool instant = false)
        {
            if (!_isInited)
            {
                Init();
            }
            // A disabled collider skips the visual update, while the setter has already stored the
            // new flag.
            if (GetComponent<Collider>() != null && !GetComponent<Collider>().enabled)
            {
                return;
            }

            RunColor(Label, state, LabelSelectedColor, _labelNormalColor, instant);
            RunHsv(IconSprite, state, IconSelectedHsv, _iconNormalHsv, instant);
            for (int i = 0; i < BackgroundSprites.Count; i++)
            {
                RunHsv(BackgroundSprites[i], state, BackgroundSelectedHsv, _backgroundNormalHsv[i], instant);
            }

            RunAlpha(GlowSprite, state, 1, 0, instant);
        }

		protected void OnPress(bool isPressed)
        {
            if (!HandleTouch)
            {
                return;
            }

			if (UICamera.currentTouch != null)
			{
			    if (isPressed)
                {
                    for (int i = 0; i < BackgroundSprites.Count; i++)
                    {
                        // State is true, so each background animates toward BackgroundSelectedHsv.
                        RunHsv(BackgroundSprites[i], true, BackgroundSelectedHsv, new Vector3(1f, 1.5f, 1.5f), false);
                    }
                }
			    else
			    {
			        // A selected tab keeps its highlighted backgrounds after release.
			        if (!_isSelected)
			        {
			            for (int i = 0; i < BackgroundSprites.Count; i++)
			            {
                            // Animates each background back to the HSV captured for it in Init.
                            RunHsv(BackgroundSprites[i], false, BackgroundSelectedHsv, _backgroundNormalHsv[i], false);
			            }
			        }
			    }
            }
        }

        private void RunHsv(UISprite sprite, bool state, Vector3 selected, Vector3 defaultValue, bool instant)
        {
            if (sprite != null)
            {
                var targetValue = state ? selected : defaultValue;
				var tween = TweenHsv.Begin(sprite.gameObject, AnimationDuration, targetValue);

                // Instant mode jumps to the target and disables the tween, so nothing animates.
                if (instant)
                {
                    tween.value = tween.to;
                    tween.enabled = false;
                }
            }
        }

        private void RunColor(UIWidget widget, bool state, Color selected, Color def, bool instant)
        {
            if (widget != null)
            {
                var targetValue = state ? selected : def;
                var tween = TweenColor.Begin(widget.gameObject, AnimationDuration, targetValue);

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
                var tween = TweenAlpha.Begin(widget.gameObject, AnimationDuration, targetValue);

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
