/*
 * Holds bit flags for effect targets. Members combine with |, and None is 0.
 */
using System;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    [Flags]
    public enum EffectTargetTypeId
    {
        None = 0,
        User = 1, 
        MineLocation = 2, 
        Tower = 4,
        FriendUser = 8,
        EnemyUser = 16,
    }
}
