/*
 * Sets a sprite's hue, saturation and brightness from a list of HSV triples, indexed by a bound
 * numeric property. Bind wraps the property in a NumericPropertiesHelper, so any numeric type can
 * serve as the index, and subscribes only if the helper accepts it. OnChange reads the index and
 * passes the chosen triple to SetNewHsv. SetNewHsv writes it to a UIBasicSprite if one is found on
 * the object or assigned in Sprite, and otherwise to an IHsvChangeable component. The Hue,
 * Saturation and Brightness flags decide which channels change.
 */
namespace Assets.Views.Base.Common.Binding.UI
{
    using System;
    using System.Collections.Generic;

    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.Views.Base.Common.Animations.Tweens;
    using Assets.Views.Base.Common.Binding.Core;
    using Assets.Views.Base.Common.Binding.Core.Helpers;
    using Assets.Views.Base.Common.Rendering;

    using UnityEngine;

    // Binding NGUI widget color by multiple colors. Binding indexing value
    [AddComponentMenu("Braredex/Bindings/Multi HSV Binding"), Serializable]
    public class MultiHsvBinding : NguiBinding
    {
        public List<Vector3> HsvParams;

        public bool Hue = true;

        public bool Saturation = true;

        public bool Brightness = true;

        public UIBasicSprite Sprite;

        protected UIBasicSprite SpriteReceiver;

        protected IHsvChangeable HsvChangeable;

        protected Property _property;

        protected NumericPropertiesHelper _helper;

        protected override void OnAwake()
        {
            this.SpriteReceiver = gameObject.GetComponent<UIBasicSprite>();
            // The component on this object wins, and the inspector-assigned Sprite is only a
            // fallback.
            if (this.SpriteReceiver == null) this.SpriteReceiver = Sprite;
            this.HsvChangeable = gameObject.GetComponent(typeof(IHsvChangeable)) as IHsvChangeable;
            if (this.SpriteReceiver == null && this.HsvChangeable == null)
                throw new NullReferenceException("SpriteReceiver == null");
        }

        protected override void Bind()
        {
            this._property = FindProperty(this.Path);

            if (this._property == null)
                return;

            this._helper = new NumericPropertiesHelper();
            // If the helper cannot read this property type, the binding stays unsubscribed.
            if (!this._helper.UpdateGetter(this._property))
                return;

            this._property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref this._property);

            // With the helper cleared, any later OnChange returns early until the next Bind.
            this._helper = null;
        }

        protected override void OnChange()
        {
            if (this._helper == null)
                return;

            // The numeric value is cast to int, so a fractional value such as 2.7 selects entry 2.
            var paramIndex = (int)this._helper.GetValue();

            if (paramIndex < 0 || paramIndex >= this.HsvParams.Count)
                throw new IndexOutOfRangeException(string.Format("ParamIndex is out of range! [value={0}] [count={1}]", paramIndex, this.HsvParams.Count));

            SetNewHsv(this.HsvParams[paramIndex]);

            base.OnChange();
        }

        protected virtual void SetNewHsv(Vector3 param)
        {
            if (this.SpriteReceiver != null)
            {
                var tween = this.SpriteReceiver.GetComponent<TweenHsv>();
                // Stopped before the write so that a running HSV tween on the sprite does not keep
                // changing the value set below.
                if (tween)
                    tween.Stop();
                // Channels that are switched off keep the sprite's current value. With Saturation
                // off, param (120, 0.3, 0.8) over a current (10, 0.9, 0.5) gives (120, 0.9, 0.8).
                this.SpriteReceiver.Hsv = new Vector3(this.Hue ? param.x : this.SpriteReceiver.Hsv.x, 
                                                      this.Saturation ? param.y : this.SpriteReceiver.Hsv.y, 
                                                      this.Brightness ? param.z : this.SpriteReceiver.Hsv.z);
            }
            else if (this.HsvChangeable != null)
            {
                // This receiver takes hue as a fraction, so degrees are divided by 360 (180
                // becomes 0.5). Channels that are switched off fall back to a fixed 0, 1 and 1
                // instead of keeping their current values.
                this.HsvChangeable.SetHsv(new Vector3(this.Hue ? param.x / 360f : 0f,
                                                      this.Saturation ? param.y : 1f,
                                                      this.Brightness ? param.z : 1f));
            }
        }
    }
}
