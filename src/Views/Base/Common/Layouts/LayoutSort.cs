/*
 * Comparison strategies for ordering layout children. A LayoutSort component supplies Sort, and
 * WidgetComparer adapts it to IComparer for LINQ ordering. The name sort orders numeric names by
 * value and other names ordinally; the sibling sort orders by hierarchy index.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Layouts
{
    public abstract class LayoutSort : MonoBehaviour
    {
        public bool Reverse;

        public abstract int Sort(UIWidget a, UIWidget b);
    }

    [AddComponentMenu("Braredex/UI/Layouts/Layout Sort By Name")]
    [RequireComponent(typeof(BaseLayout))]
    public class LayoutSortByName : LayoutSort
    {
        public override int Sort(UIWidget a, UIWidget b)
        {
            int intA, intB;

            // Non-numeric names go before numeric ones. Pairs of the same kind sort descending
            // unless Reverse is set. For example, "10" goes before "2" by default.
            if (int.TryParse(a.name, out intA) == false)
            {
                return int.TryParse(b.name, out intB) ? -1 : (string.CompareOrdinal(a.name, b.name) * (Reverse ? 1 : -1));
            }

            return int.TryParse(b.name, out intB) == false ? 1 : ((intA - intB) * (Reverse ? 1 : -1));
        }
    }

    public class WidgetComparer : System.Collections.Generic.IComparer<UIWidget>
    {
        private readonly LayoutSort _sort;

        public WidgetComparer(bool reverse = false)
        {
            // With no component given, names are compared; reverse: true yields ascending order.
            _sort = new LayoutSortByName{Reverse = reverse};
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

    public class LayoutSortBySiblingIndex : LayoutSort
    {
        public override int Sort(UIWidget a, UIWidget b)
        {
            // A destroyed widget or transform compares as equal.
            if (!a || !b || !a.transform || !b.transform)
            {
                return 0;
            }
            int siblingIndexA = a.transform.GetSiblingIndex();
            int siblingIndexB = b.transform.GetSiblingIndex();
            return (Reverse ? (-1) : 1) * siblingIndexA.CompareTo(siblingIndexB);
        }
    }
}
