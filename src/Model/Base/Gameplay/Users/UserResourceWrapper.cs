/*
 * Exposes a user's account resources and construction workers to the game model.
 * ResourceWrapperReadOnly reads the account resources and holds cached production, limit and
 * consumption figures. ResourceWrapper adds changes to the resources and refreshes those figures
 * from sector data through Cache. WorkerWrapperReadOnly builds a fixed array of WorkerInfo slots
 * sized from static construction data and derives its worker counts from those slots and from the
 * user's ConstructionData.
 */
using System.Linq;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Normalization;
using Assets.Model.Base.Gameplay.SectorScene;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users.Data;


namespace Assets.Model.Base.Gameplay.Users
{

    public abstract class ResourceWrapperReadOnly
    {
        protected readonly UserAccount Data;

        /// <summary>
        /// Lower bound used by Threshold: the first constructor component has no floor, and the
        /// other six are floored at 0.
        /// </summary>
        public readonly static Resources MinAccountResourcesLimit = new Resources(double.MinValue, 0, 0, 0, 0, 0, 0);

        /// <summary>
        /// These five figures are not derived here; they start empty and are overwritten together
        /// by ResourceWrapper.Cache.
        /// </summary>
        public Resources ResourcesPerHour = new Resources();
        public Resources ResourcesLimit = new Resources();
        public Resources ResourcesConsumedByTroops = new Resources();
        public Resources ResourcesConsumedByBuildings = new Resources();
        public Resources ResourcesMiningPerHour = new Resources();

        /// <summary>
        /// Reads the account through MustBeUpdatable, which all later reads and writes of Data go
        /// through.
        /// </summary>
        protected ResourceWrapperReadOnly(User user)
        {
            Data = user.GameData.Account.MustBeUpdatable();
        }

        public Resources Raw
        {
            get { return Data.Resources; }
        }

        public bool IsEnough(Resources resources)
        {
            return Data.Resources.CanSubstract(resources);
        }

        /// <summary>
        /// Clamps the stored resources in place between MinAccountResourcesLimit and max, and
        /// returns a clone of the values from before the clamp.
        /// </summary>
        public Resources Threshold(Resources max)
        {
            var oldValue = Data.Resources.Clone();
            Data.Resources.Threshold(MinAccountResourcesLimit, max);
            return oldValue;
        }

        /// <summary>
        /// Returns the first of Money, Uranium and Titanite with a positive amount, and Money for
        /// null or when none is positive. For example, Money 0, Uranium 5, Titanite 3 gives
        /// Uranium.
        /// </summary>
        public ResourceTypeId GetResourceTypeId(Resources resources)
        {
            // Резонанс вносит странности, когда мы используем титанит, но его "заедают"
            // ресурсы по порядку других ресурсов
            if (resources == null)
            {
                return ResourceTypeId.Money;
            }

            if (resources.Money > 0)
            {
                return ResourceTypeId.Money;
            }

            if (resources.Uranium > 0)
            {
                return ResourceTypeId.Uranium;
            }

            if (resources.Titanite > 0)
            {
                return ResourceTypeId.Titanite;
            }

            return ResourceTypeId.Money;
        }
    }
    /// <summary>
    /// Используются при записи, сумма должна быть всегда неотрицательна
    /// </summary>
    public class ResourceWrapper : ResourceWrapperReadOnly
    {
        public ResourceWrapper(User user)
            : base(user)
        {
        }

        /// <summary>
        /// Replaces the stored Resources reference, so later Add and Substract calls act on the
        /// object passed in here.
        /// </summary>
        public void Set(Resources resources)
        {
            Data.Resources = resources;
        }

        public void Add(Resources resources)
        {
            Data.Resources.Add(resources);
        }

        public void Substract(Resources resources)
        {
            Data.Resources.Substract(resources);
        }

        /// <summary>
        /// Overwrites all five cached fields in one step; the per-hour value is the sector's real
        /// rate without storage.
        /// </summary>
        public void Cache(SectorResources sectorResources, Resources troopsResources)
        {
            ResourcesPerHour = sectorResources.RealPerHourWithoutStorage;
            ResourcesLimit = sectorResources.Limit;
            ResourcesConsumedByTroops = troopsResources;
            ResourcesConsumedByBuildings = sectorResources.BuildingConsumption;
            ResourcesMiningPerHour = sectorResources.MiningPerHour;
        }

        /// <summary>
        /// Merges the given account into the stored one under the current edit context.
        /// </summary>
        public void UpdateAccount(UserAccount account)
        {
            Data.Update(UserEditContext.Current, account);
        }
    }

    public abstract class WorkerWrapperReadOnly
    {
        public readonly WorkerInfo[] Workers;
        public readonly UserEvent OnChanged = new UserEvent("Workers.OnChanged");

        protected readonly ConstructionData ConstructionData;
        protected readonly SectorWrapper Sector;
        protected static readonly Dependencies.Logging.ILog Log = Dependencies.Logging.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        protected WorkerWrapperReadOnly(User user, SectorWrapper sector)
        {
            ConstructionData = user.GameData.ConstructionData.MustBeUpdatable();
            Sector = sector;
            // Falls back to a single worker slot when static construction data is not loaded.
            var maxCount = StaticData.Current.ConstructionData != null ? StaticData.Current.ConstructionData.GetWorkerMaxCount() : 1;
            Workers = new WorkerInfo[maxCount];
            for (var i = 0; i < maxCount; ++i)
            {
                Workers[i] = new WorkerInfo();
            }
        }

        /// <summary>
        /// Количество строителей (с учетом временных строителей - пребуста)
        /// </summary>
        public int AvailableCount
        {
            // Counts permanent workers plus one for each additional-worker expiry date. For
            // example, 2 permanent workers and 1 expiry date give 3. This may differ from
            // MaxCount, which is the size of the slot array.
            get
            {
                var additionalWorkers = ConstructionData.AdditionalWorkersExpireDateTimes;
                var additionalWorkersCount = additionalWorkers == null ? 0 : additionalWorkers.Count;
                return ConstructionData.ConstructionWorkersCount + additionalWorkersCount;
            }
        }

        /// <summary>
        /// Макимально возможное количество строителей
        /// </summary>
        public int MaxCount
        {
            get
            {
                return Workers.Length;
            }
        }

        /// <summary>
        /// Counts busy slots that have no expiry date; temporary workers are left out.
        /// </summary>
        public int GetNormalBusyCount()
        {
            return Workers.Count(w => w.State == WorkerState.Busy && !w.IsTemporary());
        }

        public bool GetIsTemporaryApply()
        {
            return Workers.Any(worker => worker.IsTemporary());
        }

        /// <summary>
        /// True only if some ready temporary worker's expiry is strictly later than finishTime, so
        /// it would still exist when a job ending then completes.
        /// </summary>
        public bool HasAvaliableAdditionalWorker(System.DateTime finishTime)
        {
            foreach (var worker in Workers)
            {
                if (worker.State == WorkerState.Ready && worker.IsTemporary())
                {
                    if (worker.Until != null && worker.Until.Value > finishTime)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
