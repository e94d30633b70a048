/*
 * Sets a UIText's effect colour, effect distance and effect style from one bound property that is
 * either an int index or a bool flag. Bind tries the int form first and the bool form second.
 * OnChange takes the same position from each of the three lists independently, so the lists may
 * differ in length. Each value reaches the label's IText through a virtual setter that subclasses
 * can replace.
 */
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using Assets.Views.NGUI.Extensions.UI.Text;
using UnityEngine;
using System;
namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [System.Serializable]
    [AddComponentMenu("Braredex/Bindings/Multi Label Effect Binding")]
    public class MultiLabelEffectBinding : Binding
    {
        protected UIText LabelReceiver;
        public List<UITextEffect.FontEffect> EffectTypes = new List<UITextEffect.FontEffect>();
        public List<Color> Colors = new List<Color>();
        public List<Vector2> EffectDistances = new List<Vector2>();
        protected Property<int> ColorIndex;
        protected Property<bool> ColorFlag;
        public bool X = true;
        public bool Y = true;

        protected override void OnAwake()
        {
            LabelReceiver = gameObject.GetComponent<UIText>();
            if (LabelReceiver == null)
            {
                throw new System.NullReferenceException("LabelReceiver == null");
            }
        }

        protected override void Bind()
        {
            var property = FindProperty(Path);
            if (property == null)
            {
                return;
            }

            // The bool lookup runs only when the int lookup fails, and a property of neither type
            // is left unsubscribed.
            if (!PropertiesHelper.TryGetProperty(property, out ColorIndex) && !PropertiesHelper.TryGetProperty(property, out ColorFlag))
            {
                return;
            }

            property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            this.Unsubscribe<int>(ref ColorIndex);
            this.Unsubscribe<bool>(ref ColorFlag);
        }

        protected override void OnChange()
        {
            base.OnChange();

            // A negative index throws, but an index past the end of a list only skips that list,
            // e.g. index 2 with three colours and two distances sets the colour and leaves the
            // distance alone.
            if (ColorIndex != null)
            {
                var index = ColorIndex.Value;
                if (index < 0)
                {
                    throw new IndexOutOfRangeException("ColorIndex is < 0");
                }
                if (Colors.Count > index)
                {
                    SetEffectColor(Colors[index]); 
                }
                if (EffectDistances.Count > index)
                {
                    SetEffectDistanceOffset(EffectDistances[index]);
                } 

                if (EffectTypes.Count > index)
                {
                    SetEffectType(EffectTypes[index]);
                } 
            }
            else if (ColorFlag != null)
            { 
                // False maps to 0 and true to 1, and each list is used only when it holds at least
                // two entries.
                var flagIndex = ColorFlag.Value ? 1 : 0; 
                if (Colors.Count > 1)
                {
                    SetEffectColor(Colors[flagIndex]);
                }
                if (EffectDistances.Count > 1)
                {
                    SetEffectDistanceOffset(EffectDistances[flagIndex]);
                }

                if (EffectTypes.Count > 1)
                {
                    SetEffectType(EffectTypes[flagIndex]);
                }
            }

            base.OnChange();
        }

        protected virtual void SetEffectColor(Color color)
        {
            if (LabelReceiver == null)
            {
                return;
            }

            LabelReceiver.IText.EffectColor = color;
        }

        protected virtual void SetEffectDistanceOffset(Vector2 distance)
        {
            if(LabelReceiver == null)
            {
                return;
            }
            // An axis whose X or Y switch is off keeps its current distance, e.g. new (2, 3) over
            // current (1, 1) with Y off gives (2, 1).
            LabelReceiver.IText.EffectDistance = new Vector2(X ? distance.x : LabelReceiver.IText.EffectDistance.x, Y ? distance.y : LabelReceiver.IText.EffectDistance.y);
        }

        protected virtual void SetEffectType(UITextEffect.FontEffect effectType)
        {
            if (LabelReceiver == null)
            {
                return;
            }
            LabelReceiver.IText.EffectStyle = effectType;

        }
    }
}
