/*
 * Changes the user's VIP data: the active period, points with the level-ups they reach, and
 * periods opened or prolonged by black market activators. Each change returns a VipUndoState that
 * records the values it replaced, and a matching Undo method puts those values back. Every change
 * enqueues VipLevelChanged or VipActiveStateChanged. Users with no VIP data get an empty
 * UserVipData created on their first change.
 */
using System.Linq;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Vip.Data;

namespace Assets.Model.Base.Gameplay.Vip
{
    public class VipWrapper : VipWrapperReadOnly
    {
        public VipWrapper(User user) : base(user)
        {
        }

        /// <summary>
        /// VIP is shown when the server enabled the feature and the user has VIP data.
        /// </summary>
        public static bool VipFeatureEnabled(UserReadContext user)
        {
            // Both the server-wide feature flag and the user's own VIP data are required.
            return AppModel.Settings.Features.VipEnabled && user.Vip.HasData;
        }

        public new VipState ActiveState
        {
            get { return base.ActiveState; }
            set
            {
                // An empty UserVipData is created first, so setting the state works for a user who
                // had no VIP data; HasData is true afterwards.
                if (!HasData) GameData.VipData = new UserVipData();
                Data.ActiveState = value;
                VipActiveStateChanged.Enqueue();
            }
        }

        /// <summary>
        /// Adds points and raises the level to the highest one the points reach.
        /// </summary>
        public VipUndoState AddPoints(int points)
        {
            if (!HasData) GameData.VipData = new UserVipData();

            // The previous values are recorded before any change, so the undo can restore both the
            // points and a level that rises below.
            var state = new VipUndoState { PrevVipPoints = Data.VipPoints, PrevVipLevel = Data.VipLevel };
            Data.VipPoints += points;

            var levels = StaticData.Current.VipData == null ? null : StaticData.Current.VipData.VipLevels;
            if (levels != null)
            {
                // Example: levels needing 0, 100 and 300 points, with 250 points, give a reached
                // level of 2. DefaultIfEmpty(VipLevel) keeps the current level when no level is
                // reached.
                var reached = levels.Where(l => l.PointsToGet <= Data.VipPoints).Select(l => l.Level).DefaultIfEmpty(VipLevel).Max();
                // The level can only go up here; a reached level at or below the current one
                // leaves it and the event alone.
                if (reached > VipLevel)
                {
                    Data.VipLevel = reached;
                    VipLevelChanged.Enqueue();
                }
            }
            return state;
        }

        public void UndoAddPoints(VipUndoState state, int points)
        {
            if (state == null || !HasData) return;

            Data.VipPoints = state.PrevVipPoints;
            // The event fires only when restoring the points also changes the stored level.
            if (Data.VipLevel != state.PrevVipLevel)
            {
                Data.VipLevel = state.PrevVipLevel;
                VipLevelChanged.Enqueue();
            }
        }

        /// <summary>
        /// Prolongs a running period by the activator's duration, or opens one from now.
        /// </summary>
        public VipUndoState ActivateOrProlongVipStateItem(BlackMarketItem item)
        {
            var current = ActiveState;
            var state = new VipUndoState
            {
                PrevVipPoints = VipPoints,
                PrevVipLevel = HasData ? Data.VipLevel : null,
                PrevActiveState = current == null ? null : current.Clone()
            };

            var now = GameData.NormalizationTime;
            var duration = item.VipActivatorData.DurationSeconds;
            // Example: a period ending in 10 minutes with a 3600-second activator now ends in 70
            // minutes. A period that has already ended is replaced by a new one starting now.
            if (current != null && current.EndTime > now)
            {
                current.EndTime = current.EndTime.AddSeconds(duration);
                current.ActivatorId = item.Id;
                VipActiveStateChanged.Enqueue();
            }
            else
            {
                ActiveState = new VipState { ActivatorId = item.Id, StartTime = now, EndTime = now.AddSeconds(duration) };
            }
            return state;
        }

        public void UndoActivateOrProlongVipStateItem(VipUndoState state, BlackMarketItem item)
        {
            if (state == null) return;
            // Going through the setter restores the earlier state, which may be null, and raises
            // VipActiveStateChanged.
            ActiveState = state.PrevActiveState;
        }
    }
}
