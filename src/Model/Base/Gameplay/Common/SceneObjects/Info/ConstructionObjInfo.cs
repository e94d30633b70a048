using System;
using Assets.Model.Base.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Common.SceneObjects.Info {
    /// <summary>
    /// Level and construction period of an object. A set finish time means work is in progress;
    /// the start time may lie ahead while the work waits to begin.
    /// </summary>
    public class ConstructionObjInfo : IUpdatable<ConstructionObjInfo> {
        [JsonAttribute("l")]
        public int Level { get; set; }
        [JsonAttribute("s")]
        public DateTime? ConstructionStartTime { get; set; }
        [JsonAttribute("f")]
        public DateTime? ConstructionFinishTime { get; set; }
        [JsonAttribute("d")]
        public bool IsDestruction { get; set; }

        /// <summary>
        /// Set locally by a boost so that the finish event completes the work at once.
        /// </summary>
        [JsonSkip]
        public bool InstantFinish { get; set; }

        /// <summary>
        /// The events of this object; made on first use and kept per instance.
        /// </summary>
        [JsonSkip]
        public Constructable Constructable {
            get { return ConstructionWrapperReadOnly.GetConstructable(this); }
        }

        [JsonSkip]
        public bool IsInProgress {
            get { return ConstructionFinishTime.HasValue; }
        }

        /// <summary>
        /// In progress, but the period has not begun yet.
        /// </summary>
        [JsonSkip]
        public bool IsStartingProgress {
            get { return IsInProgress && ConstructionStartTime.HasValue && ConstructionStartTime.Value > Now; }
        }

        /// <summary>
        /// Time until the finish, never negative; null when nothing is in progress.
        /// </summary>
        [JsonSkip]
        public TimeSpan? LeftTime {
            get {
                if (!ConstructionFinishTime.HasValue) return null;
                var left = ConstructionFinishTime.Value - Now;
                return left > TimeSpan.Zero ? left : TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Part of the period that has passed, in percent from 0 to 100; null without a period.
        /// </summary>
        [JsonSkip]
        public float? Progress {
            get {
                if (!ConstructionStartTime.HasValue || !ConstructionFinishTime.HasValue) return null;
                var total = (ConstructionFinishTime.Value - ConstructionStartTime.Value).TotalSeconds;
                if (total <= 0) return 100f;
                var passed = (Now - ConstructionStartTime.Value).TotalSeconds;
                return (float)Math.Max(0, Math.Min(100, passed / total * 100));
            }
        }

        private static DateTime Now {
            get { return AppModel.ServerTime.UtcNow; }
        }

        /// <summary>
        /// Takes the other state and queues the events for what changed: level, start or finish.
        /// </summary>
        public void Update(UserEditContext user, ConstructionObjInfo other) {
            bool levelChanged = Level != other.Level;
            bool started = !IsInProgress && other.IsInProgress;
            bool finished = IsInProgress && !other.IsInProgress;

            Level = other.Level;
            ConstructionStartTime = other.ConstructionStartTime;
            ConstructionFinishTime = other.ConstructionFinishTime;
            IsDestruction = other.IsDestruction;

            if (levelChanged) Constructable.OnLevelChanged.Enqueue();
            if (started) Constructable.OnConstructionStarted.Enqueue();
            if (finished) Constructable.OnConstructionFinished.Enqueue();
        }

        public int CalcHash() {
            unchecked {
                int hash = Level;
                hash = hash * 397 ^ ConstructionStartTime.GetHashCode();
                hash = hash * 397 ^ ConstructionFinishTime.GetHashCode();
                hash = hash * 397 ^ IsDestruction.GetHashCode();
                return hash;
            }
        }
    }
}
