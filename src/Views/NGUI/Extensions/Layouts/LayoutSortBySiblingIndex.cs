/*
 * Orders widgets by their transform's sibling index, ascending unless Reverse is set; a missing
 * widget or transform compares equal.
 */
using System;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Layouts
{
    public class LayoutSortBySiblingIndex : LayoutSort
    {
        public override int Sort(UIWidget a, UIWidget b)
        {
            if (!a || !b || !a.transform || !b.transform)
                return 0;

            int indexa = a.transform.GetSiblingIndex();
            int indexb = b.transform.GetSiblingIndex();
            return (!Reverse ? 1 : -1) * indexa.CompareTo(indexb);
        }
    }
}
