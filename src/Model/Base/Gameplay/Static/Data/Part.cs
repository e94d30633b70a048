using System;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    /// <summary>
    /// The low eight bits make four sides of two bits each, inner and outer. The combined side
    /// values are masks: for example, Top = 4 + 8 = 12.
    /// </summary>
    [Flags]
    public enum Part
    {
        //Part bits:
        //1 - left negative part
        //2 - left outer part
        //4 - top negative part
        //8 - top outer part
        //16 - right negative part
        //32 - right outer part
        //64 - bottom negative part
        //128 - bottom outer part

        LeftIn = 1,
        LeftOut = 2,
        /// <summary>
        /// Left is written as 1 + 2 where the other sides use named terms, but it equals LeftIn |
        /// LeftOut = 3.
        /// </summary>
        Left = 1 + 2,

        TopIn = 4,
        TopOut = 8,
        Top = TopIn + TopOut,

        RightIn = 16,
        RightOut = 32,
        Right = RightIn + RightOut,

        BottomIn = 64,
        BottomOut = 128,
        Bottom = BottomIn + BottomOut,

        /// <summary>
        /// The shape flags start at 256, above all side bits, so a single value can hold both a
        /// shape and sides.
        /// </summary>
        Square = 256,
        ShortSimple = 512,
        ShortExtended = 1024,
        Long = 2048,
        IsLongExtended = 4096
    }
}
