/*
 * Drives a sprite's hue, saturation and brightness from a bound view-model value that selects one
 * entry of a list of HSV triples. MultiHsvBinding reads a numeric property through
 * NumericPropertiesHelper and uses it directly as the list index. It writes either to an NGUI
 * sprite's Hsv or to an IHsvChangeable component. MultiHsvBindingWithParams adds a type-index
 * property and an enabled flag, treats the list as bands of levels and computes a combined index.
 * Both classes write through SetNewHsv, so the Hue, Saturation and Brightness switches apply to
 * every write.
 */
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using Assets.Views.Base.Common.Rendering;
using Assets.Views.NGUI.Extensions.Animations.Tweens;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [System.Serializable]
    [AddComponentMenu("Braredex/Bindings/Multi HSV Binding")]
    public class MultiHsvBinding : Binding
    {
        public List<Vector3> HsvParams;
        public UIBasicSprite Sprite;
        public bool Hue = true;
        public bool Saturation = true;
        public bool Brightness = true;

        protected UIBasicSprite SpriteReceiver;
        protected IHsvChangeable HsvChangeable;

        protected Property _property;
        protected NumericPropertiesHelper _helper;

        protected override void OnAwake()
        {
            // A UIBasicSprite on this object wins over the Sprite field, which is only a fallback;
            // the IHsvChangeable is written only when no sprite was found.
            SpriteReceiver = gameObject.GetComponent<UIBasicSprite>();
            if (SpriteReceiver == null) SpriteReceiver = Sprite;
            HsvChangeable = (gameObject.GetComponent(typeof(IHsvChangeable))) as IHsvChangeable;
            // Awake fails unless at least one of the two receivers exists.
            if (SpriteReceiver == null && HsvChangeable == null)
            {
                throw new System.NullReferenceException("SpriteReceiver == null");
            }
        }

        protected override void Bind()
        {
            _property = FindProperty(Path);
            if (_property == null)
            {
                return;
            }

            _helper = new NumericPropertiesHelper();
            if (!_helper.UpdateGetter(_property))
            {
                return;
            }

            _property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref _property);
            _helper = null;
        }

        protected override void OnChange()
        {
            if (_helper == null)
            {
                return;
            }

            // The numeric value is cast to int and used directly as the index, e.g. 2 with three
            // triples selects HsvParams[2]; anything outside 0..Count-1 throws instead of being
            // clamped.
            var paramIndex = (int)_helper.GetValue();
            if (paramIndex < 0 || paramIndex >= HsvParams.Count)
            {
                throw new System.IndexOutOfRangeException(string.Format("ParamIndex is out of range! [value={0}] [count={1}]", paramIndex, HsvParams.Count));
            }

            SetNewHsv(HsvParams[paramIndex]);
            
            base.OnChange();
        }

        protected virtual void SetNewHsv(Vector3 param)
        {
            if (SpriteReceiver != null)
            {
                var tweenHsv = SpriteReceiver.GetComponent<TweenHsv>();
                if (tweenHsv)
                {
                    tweenHsv.Stop();
                }

                // Channels whose switch is off keep the sprite's current value, e.g. with
                // Saturation off, param (120, 0.5, 0.8) over current (10, 0.3, 1) gives (120, 0.3,
                // 0.8).
                SpriteReceiver.Hsv = new Vector3
                    (
                        Hue ? param.x : SpriteReceiver.Hsv.x,
                        Saturation ? param.y : SpriteReceiver.Hsv.y,
                        Brightness ? param.z : SpriteReceiver.Hsv.z
                    );
            }
            else if (HsvChangeable != null)
            {
                // This receiver gets hue divided by 360, so 180 becomes 0.5; switched-off channels
                // are sent as hue 0, saturation 1 and brightness 1, not as the receiver's current
                // values.
                HsvChangeable.SetHsv(new Vector3
                    (
                        Hue ? param.x/360 : 0,
                        Saturation ? param.y : 1,
                        Brightness ? param.z : 1
                    ));
            }
        }
    }

    /// <summary>
    /// Picks a triple from two inputs: the Path value as a level and PathTypeIndex as a column
    /// within a band. HsvParams is read as KeysValuableLevels.Length bands of _count entries each.
    /// </summary>
    [System.Serializable]
    [AddComponentMenu("Braredex/Bindings/Multi HSV Binding With Params")]
    public class MultiHsvBindingWithParams : MultiHsvBinding
    {
        public BindingPath PathTypeIndex;
        public BindingPath PathEnabled;
        public int[] KeysValuableLevels;
        public Vector3 HsvDisableValues;

        protected Property<int> _propertyTypeIndex;
        protected Property<bool> _enabled;

        NumericPropertiesHelper _helperTypeIndex;

        /// <summary>
        /// Entries per band, found by integer division of HsvParams.Count by
        /// KeysValuableLevels.Length, e.g. 9 triples and 3 thresholds give 3, and so do 10 and 3.
        /// </summary>
        private int _count;

        protected override void RegisterPaths()
        {
            base.RegisterPaths();
            RegisterPath(ref PathTypeIndex);
            RegisterPath(ref PathEnabled);
        }

        protected override void Bind()
        {
            // base.Bind subscribes the Path property to OnChange, which resolves to the override
            // below, so level, type and enabled changes all run the same combined calculation.
            base.Bind();
            var property = FindProperty(PathTypeIndex);
            if (property == null)
            {
                return;
            }

            if (!PropertiesHelper.TryGetProperty(property, out _propertyTypeIndex))
            {
                return;
            }

            _helperTypeIndex = new NumericPropertiesHelper();
            if (!_helperTypeIndex.UpdateGetter(_propertyTypeIndex))
            {
                return;
            }

            var tmpProperty = this.FindProperty<bool>(PathEnabled);
            if (tmpProperty == null)
            {
                return;
            }

            PropertiesHelper.TryGetProperty(tmpProperty, out _enabled);

            _count = HsvParams.Count/KeysValuableLevels.Length;

            _propertyTypeIndex.OnChange += OnChange;
            _enabled.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            base.Unbind();
            this.Unsubscribe<int>(ref _propertyTypeIndex);
            this.Unsubscribe<bool>(ref _enabled);
        }

        protected override void OnChange()
        {
            // The enabled check comes before the helper checks, so HsvDisableValues, still
            // filtered by the three switches, is applied even when the index helpers are not set
            // up.
            if (!_enabled.Value)
            {
                SetNewHsv(HsvDisableValues);
                return;
            }

            if (_helper == null || _helperTypeIndex == null)
            {
                return;
            }

            var paramLevel = (int) _helper.GetValue();
            if (paramLevel < 0 || paramLevel >= HsvParams.Count)
            {
                throw new System.IndexOutOfRangeException(string.Format("ParamLevel is out of range! [value={0}] [count={1}]", paramLevel, HsvParams.Count));
            }

            var paramTypeIndex = (int)_helperTypeIndex.GetValue();
            if (paramTypeIndex < 0 || paramTypeIndex >= HsvParams.Count)
            {
                throw new System.IndexOutOfRangeException(string.Format("ParamTypeIndex is out of range! [value={0}] [count={1}]", paramTypeIndex, HsvParams.Count));
            }

            if (KeysValuableLevels == null)
            {
                throw new System.IndexOutOfRangeException("KeysValuableLevels is not set!");
            }

            // Levels in [K0, K1) give band 0, [K1, K2) band 1, anything else band 2; with
            // thresholds {0, 5, 10}, level 7 gives band 1 and level 12 band 2.
            var colorIndex = 0;
            if (paramLevel >= KeysValuableLevels[0] && paramLevel < KeysValuableLevels[1])
            {
                colorIndex = 0;
            }
            else if (paramLevel >= KeysValuableLevels[1] && paramLevel < KeysValuableLevels[2])
            {
                colorIndex = 1;
            }
            else
            {
                colorIndex = 2;
            }

            // Band start plus column: with _count 3, band 1 and type index 2 select HsvParams[5].
            var index = colorIndex*_count + paramTypeIndex;
            SetNewHsv(HsvParams[index]);
        }
    }
}
