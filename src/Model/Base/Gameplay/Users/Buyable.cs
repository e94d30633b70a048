/*
 * Per-object purchase and construction state that other gameplay code reads and updates. Buyable
 * holds why an object can or cannot be bought right now, and separately for instant buying, along
 * with what is missing and a change event. Constructable holds only events for level, construction
 * start and finish, and type changes.
 */
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;

namespace Assets.Model.Base.Gameplay.Users
{
    public class Buyable
    {
        public UserEvent OnChanged = new UserEvent("Buyable.OnChanged");
        public bool AdditionalWorkerNeeded;
        public BuyableStatus Status;
        /// <summary>
        /// Instant buying keeps its own status and missing resources alongside the normal ones.
        /// </summary>
        public BuyableStatus StatusForInstantBuying;
        public Resources MissingResourceForInstantBuying;
        public Resources MissingResources;
        public int MissingConstructionBlocks;
        /// <summary>
        /// Not initialised here, so it stays null until assigned.
        /// </summary>
        public System.Collections.Generic.ICollection<RequiredObject> MissingObjects;
        public bool IsLocked
        {
            get
            {
                // A shortage of resources or objects of the same group in progress do not count as
                // locked; every other status, including any added later, does.
                return Status != BuyableStatus.CanBeBought && Status != BuyableStatus.NotEnoughResources &&
                       Status != BuyableStatus.ObjectsOfSameGroupInProgress;
            }
        }
    }

    public class Constructable
    {
        public UserEvent OnLevelChanged = new UserEvent("Constructable.OnLevelChanged");
        public UserEvent OnConstructionStarted = new UserEvent("Constructable.OnConstructionStarted");
        public UserEvent OnConstructionFinished = new UserEvent("Constructable.OnConstructionFinished");
        public UserEvent OnTypeChanged = new UserEvent("Constructable.OnTypeChanged");
    }
}
