/*
 * Non-numeric names sort before numeric ones whatever Reverse says. Within each group the order is
 * descending (ordinal for text, numeric for numbers) unless Reverse is set, which makes it
 * ascending.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Layouts
{
    [AddComponentMenu("Braredex/UI/Layouts/Layout Sort By Name")]
    [RequireComponent(typeof (BaseLayout))]
    public class LayoutSortByName : LayoutSort
    {
        public override int Sort(UIWidget a, UIWidget b)
        {
            int aInt, bInt;
            if (!int.TryParse(a.name, out aInt))
            {
                if (int.TryParse(b.name, out bInt))
                    return -1;
                return string.CompareOrdinal(a.name, b.name) * (!Reverse ? -1 : 1);
            }

            if (!int.TryParse(b.name, out bInt))
                return 1;

            return (aInt - bInt) * (!Reverse ? -1 : 1);
        }
    }
}
