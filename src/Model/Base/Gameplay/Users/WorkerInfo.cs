/*
 * One construction worker slot: its state, the price and building of its current job, and an
 * optional expiry time. A slot counts as temporary exactly when Until has a value.
 */
using System;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;

namespace Assets.Model.Base.Gameplay.Users
{
    public class WorkerInfo
    {
        public WorkerState State { get; private set; }
        public Resources Price { get; private set; }
        public SceneObject BuildingObject { get; private set; }
        public DateTime? Until { get; private set; }
        public readonly RepositoryWorker RepositoryWorker = new RepositoryWorker();

        public WorkerInfo()
        {
        }

        public bool IsTemporary()
        {
            return Until.HasValue;
        }

        /// <summary>
        /// Replaces all four values at once, so leaving out until makes the worker permanent again.
        /// </summary>
        public void SetState(WorkerState newState, SceneObject buildingObject, Resources price, DateTime? until = null)
        {
            State = newState;
            Price = price;
            BuildingObject = buildingObject;
            Until = until;
        }

        public void SetExpirationDate(DateTime until)
        {
            Until = until;
        }

        public void ResetExpirationDate()
        {
            Until = null;
        }

        public bool HasBuilding()
        {
            return BuildingObject != null;
        }
    }
}
