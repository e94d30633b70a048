/*
 * Plays an entrance on TweenObject each time the bound boolean becomes true. The object is first
 * placed at its start position with StartAlpha. Then any TweenPosition on it replays from the
 * beginning while its alpha tweens to TargetAlpha over Duration. OnAwake requires TweenObject and
 * caches which component carries the alpha; false values do nothing.
 */
using System;

using Assets.Views.Base.Common.Bindings;

using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [Serializable]
    [AddComponentMenu("Braredex/Binding/Tween Position Binding")]
    public class TweenPositionBinding : BooleanBinding
    {
        public float Duration;
        public float StartAlpha;
        public float TargetAlpha;
        public Vector3 StartPosition;
        public Vector3 TargetPosition;
        public GameObject TweenObject;
        /// <summary>
        /// When set, its local y replaces StartPosition.y as the starting height.
        /// </summary>
        public GameObject LookAtObject;

        private TweenPosition _tweenPosition;

        private UIRect _rect;
        private SpriteRenderer _sprite;
        private Material _mat;

        protected override void OnAwake()
        {
            base.OnAwake();

            if (TweenObject == null)
            {
                throw new Exception("UIWidget wasn't found (TweenPositionBinding)");
            }

            _tweenPosition = TweenObject.GetComponent<TweenPosition>();

            if (!TweenObject)
            {
                TweenObject = gameObject;
            }

            Cache();
        }

        /// <summary>
        /// Looks for the alpha carrier in this order: a UIRect on the object, then a
        /// SpriteRenderer, then the material of any Renderer, then a UIRect among the children.
        /// </summary>
        private void Cache()
        {
            _rect = TweenObject.GetComponent<UIRect>();

            _sprite = TweenObject.GetComponent<SpriteRenderer>();

            if (_mat == null && _sprite == null)
            {
                var rend = TweenObject.GetComponent<Renderer>();

                if (rend != null)
                {
                    // Renderer.material gives this renderer its own material instance, so only
                    // this object's alpha changes.
                    _mat = rend.material;
                }

                if (_mat == null)
                {
                    _rect = TweenObject.GetComponentInChildren<UIRect>();
                }
            }
        }

        /// <summary>
        /// Writes to the first carrier found, in the order UIRect, SpriteRenderer, material; with
        /// none of them, nothing changes.
        /// </summary>
        private void SetAlpha(float value)
        {
            if (_rect != null)
            {
                _rect.alpha = value;
            }
            else if (_sprite != null)
            {
                var color = _sprite.color;
                color.a = value;
                _sprite.color = color;
            }
            else if (_mat != null)
            {
                var color = _mat.color;
                color.a = value;
                _mat.color = color;
            }
        }
        
        protected override void ApplyNewValue(bool newValue)
        {
            if (!newValue)
            {
                return;
            }

            SetStartValues();

            if (_tweenPosition != null)
            {
                _tweenPosition.ResetToBeginning();
                _tweenPosition.PlayForward();
            }

            TweenAlpha.Begin(TweenObject, Duration, TargetAlpha);
        }

        private void SetStartValues()
        {
            if (!TweenObject)
            {
                return;
            }
            
            SetAlpha(StartAlpha);

            // Converting this Vector2 to the Vector3 position sets z to 0, so StartPosition.z is
            // not used.
            var vec2 = new Vector2(
                StartPosition.x,
                LookAtObject == null ? StartPosition.y : LookAtObject.transform.localPosition.y);

            TweenObject.transform.localPosition = vec2;
        }
    }
}
