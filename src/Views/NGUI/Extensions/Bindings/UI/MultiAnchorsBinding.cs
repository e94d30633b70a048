/*
 * Re-anchors the widget on this GameObject by picking one of several Vector4 anchor sets from a
 * bound int index or bool flag. Bind subscribes to whichever of the two types the property is.
 * OnChange validates and selects the entry, and SetWidgetAnchor writes the four edges and
 * refreshes the anchors at once.
 */
#region

using System;
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;

#endregion

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Bindings/Multi Anchors Binding")]
    public class MultiAnchorsBinding : Binding
    {
        #region Variables
        
        /// <summary>
        /// X - left, Y - right, Z - bottom, W - top
        /// </summary>
        public List<Vector4> Anchors;

        protected Property<int> AnchorIndex;
        protected Property<bool> AnchorFlag;
        protected UIWidget WidgetReceiver;
        #endregion

        #region Overrides of Binding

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
            var property = FindProperty(Path);

            // The as casts also cover a missing path: a null property leaves both fields null, and
            // nothing is subscribed.
            AnchorIndex = property as Property<int>;
            if (AnchorIndex != null)
            {
                AnchorIndex.OnChange += OnChange;
            }
            else
            {
                AnchorFlag = property as Property<bool>;
                if (AnchorFlag != null)
                {
                    AnchorFlag.OnChange += OnChange;
                }
            }
        }

        protected override void Unbind()
        {
            Unsubscribe(ref AnchorIndex);
            Unsubscribe(ref AnchorFlag);
        }

        protected override void OnChange()
        {
            if ((AnchorIndex == null && AnchorFlag == null) || (Anchors == null || Anchors.Count == 0))
            {
                return;
            }

            int index;
            if (AnchorIndex != null)
            {
                index = AnchorIndex.Value;
                if (index < 0 || index >= Anchors.Count)
                {
                    throw new IndexOutOfRangeException(string.Format("AnchorIndex is out of range! [value={0}] [count={1}]",
                    index,
                    Anchors.Count));
                }
            }
            else
            {
                // Unlike MultiAlphaBinding, true selects entry 0 and false selects entry 1.
                index = AnchorFlag ? 0 : 1;
                // A bool can only choose between two sets, so exactly two are required.
                if (Anchors.Count != 2)
                {
                    throw new IndexOutOfRangeException("Anchor count != 2");
                }
            }

            SetWidgetAnchor(Anchors[index]);

            base.OnChange();
        }
        #endregion

        protected virtual void SetWidgetAnchor(Vector4 anchors)
        {
            if (WidgetReceiver == null)
            {
                return;
            }

            // Each edge gets the same fraction for all three candidates and zero pixel offsets, so
            // it anchors at that fraction of its target. For example, (0, 1, 0, 1) stretches the
            // widget over the whole target, and (0, 0.5, 0, 1) covers the target's left half.
            WidgetReceiver.leftAnchor.SetToNearest(anchors.x, anchors.x, anchors.x, 0, 0, 0);
            WidgetReceiver.rightAnchor.SetToNearest(anchors.y, anchors.y, anchors.y, 0, 0, 0);
            WidgetReceiver.topAnchor.SetToNearest(anchors.w, anchors.w, anchors.w, 0, 0, 0);
            WidgetReceiver.bottomAnchor.SetToNearest(anchors.z, anchors.z, anchors.z, 0, 0, 0);
            WidgetReceiver.UpdateAnchors();
        }
    }
}
