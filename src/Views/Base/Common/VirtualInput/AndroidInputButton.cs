/*
 * Flag bits for input dialog buttons: Ok is 1, Cancel is 2 and Copy is 4.
 */
using System;

namespace Assets.Views.Base.Common.VirtualInput {
    [Flags]
    public enum AndroidInputButton {
        Ok = 1 << 0,
        Cancel = 1 << 1,
        Copy = 1 << 2,
    }
}
