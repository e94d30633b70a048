/*
 * Adapts a LayoutSort to IComparer<UIWidget> for LINQ ordering. The bool constructor builds a
 * LayoutSortByName, and passing true gives ascending name order.
 */
using System.Collections.Generic;

namespace Assets.Views.NGUI.Extensions.Layouts
{
    public class WidgetComparer : IComparer<UIWidget>
    {
        private readonly LayoutSort _sort;

        public WidgetComparer(bool reverse = false)
        {
            _sort = new LayoutSortByName {Reverse = reverse};
        }

        public WidgetComparer(LayoutSort sort)
        {
            _sort = sort;
        }

        public int Compare(UIWidget x, UIWidget y)
        {
            return _sort.Sort(x, y);
        }
    }
}
