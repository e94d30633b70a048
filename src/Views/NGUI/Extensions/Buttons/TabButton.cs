/*
 * Animates a tab between its normal and selected looks with NGUI tweens on label colour, icon and
 * background HSV, and glow alpha. Init records the normal values once, and SetState tweens each
 * part toward the selected or recorded normal value, or jumps there when instant is set. Setting
 * IsSelected animates only on a real change, and OnEnable re-applies the current state instantly.
 * With HandleTouch, the backgrounds also highlight while pressed.
 */
using Assets.Views.Base.Common.Buttons;
using Assets.Views.NGUI.Extensions.Animations.Tweens;
using UnityEngine;
using System.Collections.Generic;

namespace Assets.Views.NGUI.Extensions.Buttons
{
    [AddComponentMenu("Braredex/UI/Controls/Tab Button Script")]
    public class TabButton : BaseTabButton
    {
        public float AnimationDuration = .3f;

        public UIWidget Label;
        public Color LabelSelectedColor = new Color(1f, 0.6745098f, 0.47843137f);

        public List<UISprite> BackgroundSprites;
        public Vector3 BackgroundSelectedHsv = new Vector3(0, 1.2f, 1.2f);

        public UISprite IconSprite;
        public Vector3 IconSelectedHsv = new Vector3(0, 1.2f, 1.2f);

        public UISprite GlowSprite;

        public bool HandleTouch;

        #region Not serializable fields

        /// <summary>
        /// Runtime-only state, rebuilt by Init rather than stored with the component.
        /// </summary>
        [System.NonSerialized]
        private bool _isInited;
        [System.NonSerialized]
        private bool _isSelected;

        [System.NonSerialized]
        private Color _labelNormalColor = Color.white;
        [System.NonSerialized]
        private Vector3 _iconNormalHsv = UIGeometry.HSVzero;
        [System.NonSerialized]
        private List<Vector3> _backgroundNormalHsv = new List<Vector3>();
        #endregion Not serializable fields

        #region Properties
        /// <summary>
        /// True if current state is selected
        /// </summary>
        public override bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Repeating the same value does nothing, so no tween restarts.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    SetState(_isSelected);
                }
            }
        }
        #endregion Properties

        #region MonoBehaviour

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
                // Snaps straight to the stored state, with no animation, each time the tab is
                // re-enabled after initialisation.
                SetState(IsSelected, true);
            }
        }
        #endregion MonoBehaviour

        #region Methods
        private void Init()
        {
            // The glow starts fully transparent, set instantly.
            RunAlpha(GlowSprite, false, 0, 0, true);

            if (Label != null)
            {
                _labelNormalColor = Label.color;
            }
            if (IconSprite != null)
            {
                _iconNormalHsv = IconSprite.Hsv;
            }
            // Stores one entry per list slot, using HSVzero for empty slots, so
            // _backgroundNormalHsv stays index-aligned with BackgroundSprites; SetState and
            // OnPress read both lists at the same index, which holds only while the sprite list is
            // not changed after Init.
            foreach (var sprite in BackgroundSprites)
            {
                _backgroundNormalHsv.Add((sprite != null) ? sprite.Hsv : UIGeometry.HSVzero);
            }

            _isInited = true;
        }

        private void SetState(bool state, bool instant = false)
        {
            if (!_isInited) Init();

            // With a disabled collider the visuals stay as they are, although IsSelected has
            // already stored the new value.
            if (GetComponent<Collider>() != null && !GetComponent<Collider>().enabled) return;

            RunColor(Label, state, LabelSelectedColor, _labelNormalColor, instant);
            RunHsv(IconSprite, state, IconSelectedHsv, _iconNormalHsv, instant);
            for (int i = 0; i < BackgroundSprites.Count; ++i)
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
                    // While pressed, every background tweens to the selected HSV.
                    for (int i = 0; i < BackgroundSprites.Count; ++i)
                    {
                        RunHsv(BackgroundSprites[i], true, BackgroundSelectedHsv, new Vector3(1f, 1.5f, 1.5f), false);
                    }
                }
                else if (!_isSelected)
                {
                    // On release a selected tab keeps its highlight; only an unselected one
                    // returns to its recorded normal HSV.
                    for (int i = 0; i < BackgroundSprites.Count; ++i)
                    {
                        RunHsv(BackgroundSprites[i], false, BackgroundSelectedHsv, _backgroundNormalHsv[i], false);
                    }
                }
            }
        }

        /// <summary>
        /// Starts a TweenHsv from the sprite's current value to the chosen target over
        /// AnimationDuration. With instant, the value is set to the end at once and the tween is
        /// disabled so it does not animate. RunColor and RunAlpha follow the same pattern.
        /// </summary>
        private void RunHsv(UISprite sprite, bool state, Vector3 selected, Vector3 defaultValue, bool instant)
        {
            if (sprite != null)
            {
                var targetH = state ? selected : defaultValue;
                var tween = TweenHsv.Begin(sprite.gameObject, AnimationDuration, targetH);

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
                var targetH = state ? selected : def;
                var tween = TweenColor.Begin(widget.gameObject, AnimationDuration, targetH);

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
                var value = state ? selected : def;
                var tween = TweenAlpha.Begin(widget.gameObject, AnimationDuration, value);

                if (instant)
                {
                    tween.value = tween.to;
                    tween.enabled = false;
                }
            }
        }
        #endregion Methods
    }
}
