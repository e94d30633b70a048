namespace Assets.Views.Base.Common.Initialization
{
    using UnityEngine;

    /// <summary>
    /// Helper expands behaviour of any Widget Ngui component
    /// </summary>
    public class WidgetInitializationHelper : ItemPostInitHandler
    {
        public enum AnchorType
        {
            None,
            Horizontal,
            Vertical
        }

        /// <summary>
        /// would anchors be set to horizontal sides of parent, vertical, or none (removes any anchors)
        /// </summary>
        public AnchorType Anchors;

        /// <summary>
        /// when would anchors be updated
        /// </summary>
        public UIRect.AnchorUpdate AnchorUpdate = UIRect.AnchorUpdate.OnUpdate;

        /// <summary>
        /// anchor target of child - parent target override
        /// </summary>
        protected virtual Transform AnchorTarget
        {
            get
            {
                // Anchors point at this helper's own transform unless a subclass overrides this.
                return this.transform;
            }
        }

        protected override void InitItem(GameObject go)
        {
            // Items without a UIRect are left untouched.
            this.SetChildAnchors(go.GetComponent<UIRect>());
        }

        protected virtual void SetChildAnchors(UIRect rect)
        {
            if (!rect)
            {
                return;
            }

            // The update mode is set before the targets change so ResetAnchors uses it.
            rect.updateAnchors = this.AnchorUpdate;

            switch (this.Anchors)
            {
                // The width follows the target's sides. Clearing top and bottom leaves the height
                // free.
                case AnchorType.Horizontal:
                    rect.topAnchor.target = null;
                    rect.bottomAnchor.target = null;
                    rect.leftAnchor.target = this.AnchorTarget;
                    rect.rightAnchor.target = this.AnchorTarget;
                    break;
                case AnchorType.Vertical:
                    // The height follows the target's top and bottom. Clearing left and right
                    // leaves the width free.
                    rect.topAnchor.target = this.AnchorTarget;
                    rect.bottomAnchor.target = this.AnchorTarget;
                    rect.leftAnchor.target = null;
                    rect.rightAnchor.target = null;
                    break;
                case AnchorType.None:
                    // Clears all four anchors, so the rect keeps its current size and position.
                    rect.topAnchor.target = null;
                    rect.bottomAnchor.target = null;
                    rect.leftAnchor.target = null;
                    rect.rightAnchor.target = null;
                    break;
            }

            // Required for the new targets to take effect.
            rect.ResetAnchors();
        }
    }
}
