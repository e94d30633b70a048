/*
 * Alliance permission bit flags combined with bitwise OR; None is zero, and All is 1|2|4|8|16 =
 * 31, the union of every defined bit.
 */
using System;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
    [Flags]
    public enum AlliancePermissionType
    {
        None = 0,
        Diplomatic = 1,
        Statistics = 2,
        Antigen = 4,
        AllianceBoard = 8,
        ChatModerator = 16,
        All = Diplomatic | Statistics | Antigen | AllianceBoard | ChatModerator,
    }
}
