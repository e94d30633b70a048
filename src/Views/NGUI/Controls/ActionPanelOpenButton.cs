/*
 * Gives AnimationTarget an open or closed look through its UITweener components and passes NGUI
 * clicks on this GameObject to OnButtonClick. Awake collects the tweens and snaps them to closed,
 * and SetIsOpened then plays them only when the requested state differs from the current one.
 */
using System;
using UnityEngine;

namespace Assets.Views.NGUI.Controls
{
    [AddComponentMenu("Braredex/UI/Controls/Action Panel Button Script")]
    public class ActionPanelOpenButton : MonoBehaviour
    {
        public GameObject AnimationTarget;

        private bool _isInited;
        private bool _isOpened;
        private UITweener[] _tweens;

        public event Action OnButtonClick;

        #region properties

        public bool IsOpened
        {
            get { return _isOpened; }
        }

        #endregion

        #region unity events

        protected virtual void Awake()
        {
            if (!_isInited)
            {
                Init();
            }
        }

        protected void OnClick()
        {
            if (OnButtonClick != null)
            {
                OnButtonClick();
            }
        }
        #endregion

        public void SetIsOpened(bool value, bool immediate = false)
        {
            // Before Awake the value is only stored, and Init then resets it to closed.
            if (!_isInited)
            {
                _isOpened = value;
                return;
            }

            if (_isOpened != value)
            {
                SetOpenState(value, immediate);
            }
        }

        private void Init()
        {
            if (AnimationTarget != null)
            {
                _tweens = AnimationTarget.GetComponents<UITweener>();
            }
            _isInited = true;

            SetOpenState(false, true);
        }

        private void SetOpenState(bool open, bool immediate)
        {
            if (!_isInited)
            {
                Init();
            }

            if (_tweens != null)
            {
                foreach (var tween in _tweens)
                {
                    if (!tween) continue; // Unity entity is null
                    if (immediate)
                    {
                        // The end pose is sampled and the tween is disabled, so it does not keep
                        // running.
                        tween.Sample(open ? 1f : 0f, true);
                        tween.enabled = false;
                        continue;
                    }
                    // Each play restarts from the far end: from 0 forward when opening, from 1
                    // backward when closing.
                    tween.tweenFactor = open ? 0 : 1;
                    tween.Play(open);
                }
            }

            _isOpened = open;
        }
    }
}
