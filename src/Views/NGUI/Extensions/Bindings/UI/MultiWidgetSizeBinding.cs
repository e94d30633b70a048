/*
 * Resizes the UIWidget on the same GameObject to one of the preset sizes, chosen by a bound
 * view-model property. Bind first tries to read the property as an int, which is used as an index
 * into Sizes. If that fails, it tries a bool, where false picks entry 0 and true picks entry 1.
 * Each change of the property runs OnChange, which checks the index and passes the chosen size to
 * SetWidgetSize.
 */
using System;
using System.Collections.Generic;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Bindings/Multi Widget Size Binding")]
    public class MultiWidgetSizeBinding : Binding
    {
        /// <summary>
        /// Preset widget sizes in pixels. Bool mode needs at least two entries, and int mode needs
        /// an entry for every value the property can take.
        /// </summary>
        public List<Vector2> Sizes;

        protected UIWidget WidgetReceiver;

        protected Assets.ViewModel.Base.Common.Contextes.Core.Property<int> SizeIndex;
        protected Assets.ViewModel.Base.Common.Contextes.Core.Property<bool> SizeFlag;

        
        /// <summary>
        /// Unity calls this when the component is added or reset in the editor. Sizes starts with
        /// two copies of the widget's current size, which is enough for bool mode.
        /// </summary>
        protected void Reset()
        {
            WidgetReceiver = gameObject.GetComponent<UIWidget>();
            Sizes = new List<Vector2>(2) { new Vector2(WidgetReceiver.width, WidgetReceiver.height), new Vector2(WidgetReceiver.width, WidgetReceiver.height) };
        }

        protected override void OnAwake()
        {
            WidgetReceiver = gameObject.GetComponent<UIWidget>();

            if (WidgetReceiver == null)
            {
                throw new NullReferenceException("WidgetReceiver == null");
            }
        }

        protected override void Bind()
        {
            var p = FindProperty(Path);

            if (p == null)
            {
                return;
            }

            if (!p.TryGetProperty(out SizeIndex) && !p.TryGetProperty(out SizeFlag))
            {
                return;
            }

            p.OnChange += OnChange;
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

                // With three sizes, for example, a value of 3 or -1 throws instead of leaving the
                // widget unchanged.
                if (index < 0 || index >= Sizes.Count)
                {
                    throw new IndexOutOfRangeException(String.Format("SizeIndex is out of range! [value={0}] [count={1}]", index, Sizes.Count));
                }

                SetWidgetSize(Sizes[index]);
            }
            else if (SizeFlag != null)
            {
                index = SizeFlag.Value ? 1 : 0; // false == 0, true == 1

                if (Sizes.Count < 2)
                {
                    throw new IndexOutOfRangeException(String.Format("Sizes count < 2! [value={0}] [count={1}]", index, Sizes.Count));
                }

                SetWidgetSize(Sizes[index]);
            }

            base.OnChange();
        }

        protected virtual void SetWidgetSize(Vector2 size)
        {
            if (WidgetReceiver == null)
            {
                return;
            }

            // The casts truncate toward zero, so a size of (120.7, 40.2) becomes 120 by 40.
            WidgetReceiver.SetDimensions((int)size.x, (int)size.y);
        }
    }
}
