/*
 * Lazily created, process-wide lookup tables for Buyable and Constructable state, plus a check on
 * a resource building's next level. The tables are static, so every wrapper instance and every
 * user shares the same entries. The first request for a key creates and stores an empty object,
 * and later requests return that same object.
 */
using System.Collections.Generic;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;

namespace Assets.Model.Base.Gameplay.Users
{
    public abstract class ConstructionWrapperReadOnly
    {
        public UserEvent ResourceMiningBoostsChanged = new UserEvent("ConstructionWrapper.ResourceMiningBoostsChanged");
        /// <summary>
        /// Entries are added but never removed here, so the tables keep every object that was ever
        /// requested.
        /// </summary>
        protected static readonly Dictionary<SceneObject, Buyable> Buyables = new Dictionary<SceneObject, Buyable>();
        protected static readonly Dictionary<ConstructionObjInfo, Constructable> Constructables = new Dictionary<ConstructionObjInfo, Constructable>();

        protected ConstructionWrapperReadOnly(User user)
        {
            UpdatableUtils.MustBeUpdatable<SceneObject>(null);
        }

        public static Buyable GetBuyable(SceneObject so)
        {
            Buyable ret;
            // For example, two calls with the same SceneObject return the same Buyable, so events
            // subscribed after the first call still fire.
            if (!Buyables.TryGetValue(so, out ret))
                Buyables.Add(so, ret = new Buyable());
            return ret;
        }

        public static Constructable GetConstructable(ConstructionObjInfo info)
        {
            Constructable ret;
            if (!Constructables.TryGetValue(info, out ret))
                Constructables.Add(info, ret = new Constructable());
            return ret;
        }

        public bool CheckLocalStorage(SceneObject so)
        {
            // Gives false when the object has no building info, NextLevel is negative, or its type
            // is not a resource building.
            if (so.BuildingInfo == null || so.NextLevel < 0 || !so.Type.BuildingInfo.IsResource)
                return false;
            // Gives true only when the next level's resources exist and are not empty.
            return so.Type.BuildingInfo.GetLevelInfo<BuildingLevelInfo>(so.NextLevel).Resources != null && !so.Type.BuildingInfo.GetLevelInfo<BuildingLevelInfo>(so.NextLevel).Resources.IsEmpty();
        }
    }

    public class ConstructionWrapper : ConstructionWrapperReadOnly
    {
        public ConstructionWrapper(User user)
            : base(user)
        {
        }
    }
}
