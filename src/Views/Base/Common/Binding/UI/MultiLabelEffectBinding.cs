/*
 * Switches an NGUI label's text effect, meaning its colour, distance and style, among presets
 * chosen by a bound int index or bool flag. Colors, EffectDistances and EffectTypes are parallel
 * lists read with the same index. Each list is applied on its own, so a shorter list just leaves
 * its part of the effect unchanged. Bind tries the property as an int first, then as a bool, and
 * subscribes only if one fits. The label is looked up in OnAwake and must exist.
 */
namespace Assets.Views.Base.Common.Binding.UI
{
    using System;
    using System.Collections.Generic;

    using Assets.Dependencies.NGUI.Scripts.UI;
    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.Views.Base.Common.Binding.Core;
    using Assets.Views.Base.Common.Binding.Core.Helpers;

    using UnityEngine;

    // Binding NGUI label by drop shadow or drop edge effect by indexing - can handle all colors
    [AddComponentMenu("Braredex/Bindings/Multi Label Effect Binding"), Serializable]
    public class MultiLabelEffectBinding : NguiBinding
    {
        public List<UILabel.Effect> EffectTypes = new List<UILabel.Effect>();

        public List<Color> Colors = new List<Color>();

        public List<Vector2> EffectDistances = new List<Vector2>();

        public bool X = true;

        public bool Y = true;

        protected UITextAdapter LabelReceiver;

        protected Property<int> ColorIndex;

        protected Property<bool> ColorFlag;

        protected override void OnAwake()
        {
            this.LabelReceiver = gameObject.GetComponent<UITextAdapter>();

            if (this.LabelReceiver == null)
                throw new NullReferenceException("LabelReceiver == null");
        }

        protected override void Bind()
        {
            var property = FindProperty(this.Path);

            if (property == null)
                return;

            // The int attempt comes first, so the bool form is tried only when the property is not
            // an int.
            if (!PropertiesHelper.TryGetProperty(property, out this.ColorIndex) &&
                !PropertiesHelper.TryGetProperty(property, out this.ColorFlag))
                return;

            // Subscribed through the untyped property, while Unbind releases it through the typed
            // fields.
            property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref this.ColorIndex);
            Unsubscribe(ref this.ColorFlag);
        }

        protected override void OnChange()
        {
            base.OnChange();

            // index-based
            if (this.ColorIndex != null)
            {
                var index = this.ColorIndex.Value;

                // Only negative values throw. An index past the end of a list just skips that
                // list, so index 2 with two colours and three distances sets only the distance.
                if (index < 0)
                    throw new IndexOutOfRangeException("ColorIndex is < 0");

                if (this.Colors.Count > index)
                    SetEffectColor(this.Colors[index]);

                if (this.EffectDistances.Count > index)
                    SetEffectDistanceOffset(this.EffectDistances[index]);

                if (this.EffectTypes.Count > index)
                    SetEffectType(this.EffectTypes[index]);
            }
            else if (this.ColorFlag != null)
            {
                // True = 1, Not True = 0
                var index = this.ColorFlag.Value ? 1 : 0;

                // A list needs at least two entries to be used with the flag; false reads entry 0
                // and true reads entry 1.
                if (this.Colors.Count > 1)
                    SetEffectColor(this.Colors[index]);

                if (this.EffectDistances.Count > 1)
                    SetEffectDistanceOffset(this.EffectDistances[index]);

                if (this.EffectTypes.Count > 1)
                    SetEffectType(this.EffectTypes[index]);
            }

            base.OnChange();
        }

        protected virtual void SetEffectColor(Color color)
        {
            if (this.LabelReceiver == null)
                return;

            this.LabelReceiver.effectColor = color;
        }

        protected virtual void SetEffectDistanceOffset(Vector2 distance)
        {
            if (this.LabelReceiver == null)
                return;

            // An axis that is switched off keeps the label's current distance. With Y off, (2, 3)
            // over a current (1, 1) gives (2, 1).
            this.LabelReceiver.effectDistance = new Vector2(this.X ? distance.x : this.LabelReceiver.effectDistance.x,
                                                            this.Y ? distance.y : this.LabelReceiver.effectDistance.y);
        }

        protected virtual void SetEffectType(UILabel.Effect effectType)
        {
            if (this.LabelReceiver == null)
                return;

            this.LabelReceiver.effectStyle = effectType;
        }
    }
}
