/*
 * Resizes the UIWidget on the same GameObject to one entry of Sizes, chosen by a bound int index
 * or bool flag. OnAwake fetches the widget, and Bind resolves the property at Path, first as int
 * and then as bool, before subscribing OnChange. OnChange picks the entry and passes it to
 * SetWidgetSize, which subclasses can override to apply only part of the size.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Common.Binding.Core.Helpers;

namespace Assets.Views.Base.Common.Binding.UI
{
    [AddComponentMenu("Braredex/Bindings/Multi Widget Size Binding")]
    public class MultiWidgetSizeBinding : NguiBinding
    {
        public List<Vector2> Sizes;
        
        protected UIWidget WidgetReceiver;

        protected Property<int> SizeIndex;
        protected Property<bool> SizeFlag;

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor. It seeds two
        /// entries with the widget's current size, which is the count a bool flag needs.
        /// </summary>
        protected void Reset()
        {
            WidgetReceiver = gameObject.GetComponent<UIWidget>();
            Sizes = new List<Vector2>(2)
            {
                new Vector2(WidgetReceiver.width, WidgetReceiver.height),
                new Vector2(WidgetReceiver.width, WidgetReceiver.height)
            };
        }

        protected override void OnAwake()
        {
            // Always takes the widget from the same GameObject, replacing any earlier value.
            WidgetReceiver = gameObject.GetComponent<UIWidget>();

            if (WidgetReceiver == null)
                throw new NullReferenceException("WidgetReceiver == null");
        }

        protected override void Bind()
        {
            Property prop = FindProperty(Path);
            if (prop == null)
                return;

            if (!PropertiesHelper.TryGetProperty(prop, out SizeIndex) &&
                !PropertiesHelper.TryGetProperty(prop, out SizeFlag))
                return;

            prop.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref SizeIndex);
            Unsubscribe(ref SizeFlag);
        }

        protected override void OnChange()
        {
            int index;

            if (SizeIndex != null)
            {
                index = SizeIndex.Value;

                // There is no fallback index here: with two sizes, a value of 2 or -1 throws.
                if ((index < 0) || (index >= Sizes.Count))
                    throw new IndexOutOfRangeException(string.Format("SizeIndex is out of range! [value={0}] [count={1}]",
                        index, Sizes.Count));

                SetWidgetSize(Sizes[index]);
            }
            else if (SizeFlag != null)
            {
                // True selects Sizes[1] and false selects Sizes[0]; fewer than two entries throws
                // even when the flag is false.
                index = SizeFlag.Value ? 1 : 0;

                if (Sizes.Count < 2)
                    throw new IndexOutOfRangeException(string.Format("Sizes count < 2! [value={0}] [count={1}]",
                        index, Sizes.Count));

                SetWidgetSize(Sizes[index]);
            }

            base.OnChange();
        }

        protected virtual void SetWidgetSize(Vector2 size)
        {
            if (WidgetReceiver == null)
                return;

            // The int casts truncate toward zero, so a size of 120.9 becomes 120 pixels.
            WidgetReceiver.SetDimensions((int) size.x, (int) size.y);
        }
    }
}
