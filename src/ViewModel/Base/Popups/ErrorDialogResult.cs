/*
 * A flag set of error dialog buttons, one bit each, from 1 for None up to 1024 for Ok. Because
 * None is nonzero, an empty set is 0, which no member names.
 */
using System;


namespace Assets.ViewModel.Base.Popups
{
    [Flags]
    public enum ErrorDialogResult
    {
        None = 1 << 0,
        Yes = 1 << 1,
        No = 1 << 2,
        Continue = 1 << 3,
        Retry = 1 << 4,
        Relogin = 1 << 5,
        Abort = 1 << 6,
        LogOut = 1 << 7,
        Support = 1 << 8,
        Download = 1 << 9,
        // singles 
        Ok = 1 << 10
    }
}
