/*
 * A flag set of dialog outcomes; None is bit 0 rather than zero, so no member equals 0.
 */
using System;


namespace Assets.ViewModel.Base.Popups
{
    [Flags]
    public enum DialogResult
    {
        None = 1 << 0,
        Ok = 1 << 1,
        Cancel = 1 << 2,
        Yes = 1 << 3,
        No = 1 << 4
    }
}
