/*
 * A read-only view of one user's map state, backed by the user's UserGameData. It exposes the
 * pending target position, the map state, the last teleport times, and the time left before each
 * teleport kind is allowed again. The delays come from the sector teleportation settings.
 */
using System;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Map
{
    public abstract class MapWrapperReadOnly
    {
        protected UserGameData GameData;

        public MapPos ChangingToMapPos
        {
            get
            {
                return GameData.ChangingToMapPos;
            }
        }

        public MapStateId StateId
        {
            get
            {
                return GameData.MapStateId;
            }
        }

        public DateTime? LastTeleportationTime
        {
            get
            {
                // Missing MapData reads as no teleport recorded, as in the random getter below.
                return GameData.MapData == null ? (DateTime?) null : GameData.MapData.LastTeleportationTime;
            }
        }

        public DateTime? LastRandomTeleportationTime
        {
            get
            {
                return GameData.MapData == null ? (DateTime?)null : GameData.MapData.LastRandomTeleportationTime;
            }
        }

        public TimeSpan? TimeToNextDirectTeleportation
        {
            get
            {
                // Remaining time is last + delay - now. For example, a teleport at day 0 with a
                // 3-day delay, viewed at day 1, gives 2 days. Once the delay has passed, the value
                // turns negative rather than zero.
                if (LastTeleportationTime == null) return null;

                var delay = TimeSpan.FromDays(AppModel.Settings.Features.SectorTeleportation.RegularTeleportationDelayDays);
                return LastTeleportationTime.Value + delay - AppModel.ServerTime.UtcNow;
            }
        }

        public TimeSpan? TimeToNextRandomleportation
        {
            get
            {
                if (LastRandomTeleportationTime == null) return null;

                var delay = TimeSpan.FromDays(AppModel.Settings.Features.SectorTeleportation.RandomTeleportationDelayDays);
                return LastRandomTeleportationTime.Value + delay - AppModel.ServerTime.UtcNow;
            }
        }

        /// <summary>
        /// MapWrapper enqueues this whenever ChangingToMapPos is set.
        /// </summary>
        public UserEvent OnChangingToMapPos = new UserEvent("MapWrapper.OnChangingToMapPos");

        protected MapWrapperReadOnly(User user)
        {
            // The data reference is fixed at construction, and read-only instances also require
            // updatable game data.
            GameData = user.GameData.MustBeUpdatable();
        }
    }
}
