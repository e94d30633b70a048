/*
 * Item description popup: for top or bottom alignment it only sets the label pivot before base
 * preparation; for side alignments it lays out the text itself.
 */
using UnityEngine;
using Assets.Views.NGUI.Controls;
using Assets.Views.Base.Popups;

namespace Assets.Views.Nords.Popups
{
    public class NordsItemDescriptionPopup : ItemDescriptionPopup
    {
        protected override void Preparation()
        {
            // Bottom pivots the label at its top, so text extends downward; Top does the reverse.
            if (Item.Aligne == DescriptionPopupHelper.Alignes.Bottom)
            {
                Label.pivot = UIWidget.Pivot.Top;
                base.Preparation();
            }
            else if (Item.Aligne == DescriptionPopupHelper.Alignes.Top)
            {
                Label.pivot = UIWidget.Pivot.Bottom;
                base.Preparation();
            }
            else
            {
                // Any alignment besides Top, Bottom and Left is treated as the right side, and
                // base preparation is skipped.
                Label.text = Item.Text;
                var thisWidget = GetComponent<UIWidget>();
                var isLeft = Item.Aligne == DescriptionPopupHelper.Alignes.Left;
                Container.leftAnchor.target = isLeft ? thisWidget.transform : Item.TargetWidget.transform;
                Container.rightAnchor.target = isLeft ? Item.TargetWidget.transform : thisWidget.transform;
                // With relative 0, Left spans from this widget's left edge plus BorderPadding to
                // the target's left edge minus BorderPadding; relative 1 mirrors this using right
                // edges.
                Container.leftAnchor.relative = Item.Aligne == DescriptionPopupHelper.Alignes.Left ? 0 : 1;
                Container.rightAnchor.relative = Item.Aligne == DescriptionPopupHelper.Alignes.Left ? 0 : 1;
                Container.leftAnchor.absolute = BorderPadding;
                Container.rightAnchor.absolute = -BorderPadding;
                // The pivot faces the target, so the text sits against it.
                Container.pivot = isLeft ? UIWidget.Pivot.Right : UIWidget.Pivot.Left;
                Label.pivot = Container.pivot;
                Container.transform.localPosition = new Vector3(0, TargetWorldPosition.y);
                Label.transform.localPosition = Vector3.zero;
            }
        }
    }
}
