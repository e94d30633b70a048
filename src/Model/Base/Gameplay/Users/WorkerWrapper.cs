using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.SectorScene;
using Assets.Model.Base.Gameplay.Static;

namespace Assets.Model.Base.Gameplay.Users
{
    /// <summary>
    /// Lays the worker slots out from the construction data and the sector: owned workers come
    /// first (permanent, then temporary ones with their expiry), busy ones take the buildings in
    /// progress, and the slots still to buy are Locked with their price.
    /// </summary>
    public class WorkerWrapper : WorkerWrapperReadOnly
    {
        public WorkerWrapper(User user, SectorWrapper sector) : base(user, sector)
        {
            // Laid out when made, as the buying wrapper does its first update, so the signed-in
            // user's workers are Ready, Busy or Locked before any building finishes.
            Update();
        }

        /// <summary>
        /// A building under construction, upgrade or repair occupies a worker.
        /// </summary>
        public static bool IsBuildingNeedWorker(SceneObject so)
        {
            return so != null && so.IsBuilding && so.ConstructionInfo != null && so.ConstructionInfo.IsInProgress;
        }

        public void Update()
        {
            int permanent = ConstructionData.ConstructionWorkersCount;
            List<DateTime> temporary = ConstructionData.AdditionalWorkersExpireDateTimes == null
                ? new List<DateTime>()
                : ConstructionData.AdditionalWorkersExpireDateTimes.OrderBy(t => t).ToList();
            int owned = permanent + temporary.Count;

            var busy = Sector.Buildings == null
                ? new List<SceneObject>()
                : Sector.Buildings.Where(IsBuildingNeedWorker).ToList();
            int busyIndex = 0;

            var prices = StaticData.Current.ConstructionData;
            for (int i = 0; i < Workers.Length; ++i)
            {
                if (i < owned)
                {
                    DateTime? until = i >= permanent ? temporary[i - permanent] : (DateTime?)null;
                    if (busyIndex < busy.Count)
                        Workers[i].SetState(WorkerState.Busy, busy[busyIndex++], null, until);
                    else
                        Workers[i].SetState(WorkerState.Ready, null, null, until);
                }
                else
                {
                    var price = prices != null && i > 0 ? prices.GetWorkerNextPrice(i) : null;
                    Workers[i].SetState(WorkerState.Locked, null, price);
                }
            }

            OnChanged.Enqueue();
        }

        public void UpdateOnFullUserRefresh()
        {
            Update();
        }
    }
}
