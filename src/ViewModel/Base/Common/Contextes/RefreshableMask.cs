/*
 * Bit flags for refresh requests: bits 0 to 27 carry custom events, and bits 28 to 31 carry fixed
 * flags.
 */
using System;


namespace Assets.ViewModel.Base.Common.Contextes
{

    [Flags]
    public enum RefreshableMask
    {

        // Event Mask Bits:
        EventA = (1 << 0),
        EventB = (1 << 1),
        EventC = (1 << 2),
        EventD = (1 << 3),
        EventE = (1 << 4),
        EventF = (1 << 5),
        EventG = (1 << 6),
        EventH = (1 << 7),
        /// <summary>
        /// (1 &lt;&lt; 28) - 1 is 0x0FFFFFFF, so this mask covers bits 0 to 27, well beyond EventH.
        /// </summary>
        CustomEvents = (1 << 28) - 1,

        EventOnNormalized = (1 << 28),

        EventDefault = (1 << 29),

        MarkAsDirty = (1 << 30),

        /// <summary>
        /// 1 &lt;&lt; 31 sets the int sign bit, so this member is negative and equals int.MinValue.
        /// </summary>
        FirstRefresh = (1 << 31)
    }
}
