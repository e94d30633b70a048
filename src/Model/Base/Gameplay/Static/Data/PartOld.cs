/*
 * Holds single-bit flags. Each side takes one bit from 1 to 8, and the shape flags follow from 16
 * to 256.
 */
using System;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    [Flags]
    public enum PartOld
    {
        Left = 1,
        Top = 2,
        Right = 4,
        Bottom = 8,
        Square = 16,
        ShortSimple = 32,
        ShortExtended = 64,
        Long = 128,
        IsLongExtended = 256
    }
}
