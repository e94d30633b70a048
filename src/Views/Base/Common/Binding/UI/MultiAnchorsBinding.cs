/*
 * Moves an NGUI widget's four edge anchors to one of several preset Vector4 sets, picked by a
 * bound view-model value. Bind accepts either an int property, used directly as an index into
 * Anchors, or a bool property, which chooses between exactly two entries, and subscribes whichever
 * cast succeeds. Each change runs OnChange, which checks the index and hands the chosen vector to
 * SetWidgetAnchor, which rewrites the anchors and refreshes the widget. OnAwake must find a
 * UIWidget on the same object, or the component throws.
 */
namespace Assets.Views.Base.Common.Binding.UI
{
    using System;
    using System.Collections.Generic;

    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.Views.Base.Common.Binding.Core;

    using UnityEngine;

    // Binding NGUI widget position by multiple anchors. Binding indexing value
    [AddComponentMenu("Braredex/Bindings/Multi Anchors Binding")]
    public class MultiAnchorsBinding : NguiBinding
    {
        /// <summary>
        /// Custom lost screen anchors values. It's used for additional field used for cope custom anchor position
        /// i.e. x = LeftPadding + Anchors.x!
        /// </summary>
        public List<Vector4> Anchors;

        /// <summary>
        /// Set when the bound property is an int, and takes priority over AnchorFlag in OnChange.
        /// </summary>
        protected Property<int> AnchorIndex;

        protected Property<bool> AnchorFlag;

        protected UIWidget WidgetReceiver;

        protected override void OnAwake()
        {
            this.WidgetReceiver = gameObject.GetComponent<UIWidget>();

            if (this.WidgetReceiver == null)
                throw new NullReferenceException("WidgetReceiver == null");
        }

        protected override void Bind()
        {
            var property = FindProperty(this.Path);

            // A failed cast yields null rather than throwing, so a missing property or one of
            // another type leaves both fields null and subscribes nothing.
            this.AnchorIndex = property as Property<int>;

            if (this.AnchorIndex != null)
                this.AnchorIndex.OnChange += OnChange;
            else
            {
                this.AnchorFlag = property as Property<bool>;

                if (this.AnchorFlag != null)
                    this.AnchorFlag.OnChange += OnChange;
            }
        }

        protected override void Unbind()
        {
            Unsubscribe(ref this.AnchorIndex);
            Unsubscribe(ref this.AnchorFlag);
        }

        protected override void OnChange()
        {
            // When nothing is bound or no anchors are configured, the widget is left as it is.
            if ((this.AnchorIndex == null && this.AnchorFlag == null) || this.Anchors == null || this.Anchors.Count == 0)
                return;

            int anchorIndex;

            if (this.AnchorIndex != null)
            {
                anchorIndex = this.AnchorIndex.Value;

                if (anchorIndex < 0 || anchorIndex >= this.Anchors.Count)
                    throw new IndexOutOfRangeException(string.Format("AnchorIndex is out of range! [value={0}] [count={1}]", anchorIndex, this.Anchors.Count));
            }
            else if (this.AnchorFlag != null)
            {
                // Here true picks the first entry and false the second, so Anchors [A, B] with the
                // flag true applies A.
                anchorIndex = (bool)this.AnchorFlag ? 0 : 1;

                if (this.Anchors.Count != 2)
                    throw new IndexOutOfRangeException("Anchor count != 2");
            }
            else
                return;

            SetWidgetAnchor(this.Anchors[anchorIndex]);

            base.OnChange();
        }

        protected virtual void SetWidgetAnchor(Vector4 anchors)
        {
            if (this.WidgetReceiver == null)
                return;

            // Mapping of the Vector4 components: x is left, y is right, w is top and z is bottom.
            // Each value is used as the relative position, with no pixel offset.
            this.WidgetReceiver.leftAnchor.SetToNearest(anchors.x, anchors.x, anchors.x, 0f, 0f, 0f);
            this.WidgetReceiver.rightAnchor.SetToNearest(anchors.y, anchors.y, anchors.y, 0f, 0f, 0f);
            this.WidgetReceiver.topAnchor.SetToNearest(anchors.w, anchors.w, anchors.w, 0f, 0f, 0f);
            this.WidgetReceiver.bottomAnchor.SetToNearest(anchors.z, anchors.z, anchors.z, 0f, 0f, 0f);

            // Runs only after all four anchors are set, so the widget is recalculated from the
            // complete new set.
            this.WidgetReceiver.UpdateAnchors();
        }
    }
}
