/*
 * Holds construction timing for one view and answers questions about progress, remaining time and
 * queue time. There are two sources: when a unit ref has been set, progress and left time come
 * from that unit; otherwise they are computed from the start and finish times against
 * user.Normalization.Time. A troops group id set through Set(user, id) enables the total queue
 * time over that group's orders. Each Set overload returns the instance so calls can be chained.
 */
using System;
using System.Linq;
using System.Reflection;

using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Units;

namespace Assets.ViewModel.Base.Forms.Boost {
  public class ConstructionViewModelInfo {
    private static readonly ILog Log = LogManager.GetLogger((MethodBase.GetCurrentMethod()).DeclaringType);
    public int Level;
    public DateTime? ConstructionStartTime;
    public DateTime? ConstructionFinishTime;
    public bool InstantFinish;

    public ConstructionViewModelInfo() {
    }

    /// <summary>
    /// Null until Set(user, troopsGroupId) runs. Until then GetTotalQeueueTime returns zero.
    /// </summary>
    private TroopsGroupId? _troopsGroupId = null;
    private UserRef<Unit> _unitsRef;

    public TimeSpan GetTotalQeueueTime(UserReadContext user) {
      if (!this._troopsGroupId.HasValue) {
        return TimeSpan.Zero;
      }

      return GetTotalQeueueTime(user, user.Troops.Factory.GetOrders(this._troopsGroupId.Value));
    }

    public TimeSpan? GetLeftTime(UserReadContext user) {
      // Without a unit ref, this is the finish time minus the normalized time, and it goes
      // negative once the finish time has passed. With no finish time it is null.
      return this._unitsRef.IsNull
        ? ((!this.ConstructionFinishTime.HasValue) ? (TimeSpan?)null : (this.ConstructionFinishTime.Value - user.Normalization.Time))
        : this._unitsRef.Get(user).LeftTime;
    }

    public ConstructionViewModelInfo Set(DateTime? start, DateTime? finish) {
      this.ConstructionStartTime = start;
      this.ConstructionFinishTime = finish;
      return this;
    }

    /// <summary>
    /// A null argument leaves every field unchanged. The troops group and unit ref are never
    /// copied.
    /// </summary>
    public ConstructionViewModelInfo Set(ConstructionViewModelInfo other) {
      if (other != null) {
        this.Level = other.Level;
        this.ConstructionStartTime = other.ConstructionStartTime;
        this.ConstructionFinishTime = other.ConstructionFinishTime;
        this.InstantFinish = other.InstantFinish;
      }
      return this;
    }

    public ConstructionViewModelInfo Set(ConstructionObjInfo other) {
      if (other != null) {
        this.Level = other.Level;
        this.ConstructionStartTime = other.ConstructionStartTime;
        this.ConstructionFinishTime = other.ConstructionFinishTime;
        this.InstantFinish = other.InstantFinish;
      }
      return this;
    }

    public ConstructionViewModelInfo Set(UserReadContext user, TroopsGroupId troopsGroupId) {
      this._troopsGroupId = troopsGroupId;
      return this;
    }

    public ConstructionViewModelInfo Set(UserRef<Unit> unitsRef) {
      _unitsRef = unitsRef;
      return this;
    }

    public bool GetIsInProgress(UserReadContext user) {
      return this._unitsRef.IsNull
        ? this.ConstructionFinishTime.HasValue && this.ConstructionStartTime.HasValue
        : this._unitsRef.Get(user).Progress.HasValue;
    }

    /// <summary>
    /// The unit's progress wins. Otherwise both timestamps are required, and null is returned if
    /// either is missing.
    /// </summary>
    public int? GetProgress(UserReadContext user) {
      if (!this._unitsRef.IsNull) {
        return this._unitsRef.Get(user).Progress;
      }

      if(!this.ConstructionFinishTime.HasValue || !this.ConstructionStartTime.HasValue) {
        return null;
      }

      var time = user.Normalization.Time;

      // Past the finish time, a non-instant construction logs an error and reports 100. With
      // InstantFinish the formula below runs unclamped.
      if (!this.InstantFinish && time > this.ConstructionFinishTime.Value) {
        Log.Error("Construction finish time < NormalizationTime");
        return 100;
      }

      var normTimeTotalSec = (this.ConstructionFinishTime.Value - time).TotalSeconds;
      var totalTimeTotalSec = (this.ConstructionFinishTime.Value - this.ConstructionStartTime.Value).TotalSeconds;
      // Example: finish 400 s after start with 100 s left gives 100 * (1 - 100/400) = 75. The cast
      // truncates toward zero.
      return (int)(100 * (1 - (normTimeTotalSec / totalTimeTotalSec)));
    }

    /// <summary>
    /// Sums the remaining time of each order and skips orders that report none. An empty array
    /// gives TimeSpan.Zero.
    /// </summary>
    public static TimeSpan GetTotalQeueueTime(UserReadContext user, TroopsOrder[] orders) {
      var total = TimeSpan.Zero;
      return orders
        .Select(o => user.Troops.Factory.GetOrderTotalTimeLeft(o))
        .Where(timeLeft => timeLeft.HasValue)
        .Aggregate(total, (current, timeLeft) => current + (timeLeft ?? TimeSpan.Zero));
    }
  }
}
