/*
 * Wraps the conversion part of a user's game data. The read-only base exposes the job list and a
 * change event. The derived class changes state: it hands out job ids, creates the list, pays out
 * a finished job's output and reverses that payout. The start command calls these in order and has
 * them share the data.
 */
using System.Linq;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Normalization;
using Assets.Model.Base.Gameplay.ResourcesConversion.Data;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.ResourcesConversion
{
    public abstract class ResourcesConversionWrapperReadOnly
    {
        public UserEvent ResourcesConversionJobChanged = new UserEvent("ResourcesConversionJob.ResourcesConversionJobChanged");

        protected UserGameData GameData;
        protected NotificationsWrapper Notifications;
        protected ResourceWrapper Resources;

        protected ResourcesConversionWrapperReadOnly(User user, ResourceWrapper resources, NotificationsWrapper notifications)
        {
            // The data must pass MustBeUpdatable before it is stored, and every later read goes
            // through this reference.
            GameData = UpdatableUtils.MustBeUpdatable(user.GameData);
            Notifications = notifications;
            Resources = resources;
        }

        /// <summary>
        /// Callers should check this before reading the other two properties. Those assume
        /// ResourcesConversionData is non-null.
        /// </summary>
        public bool HasData { get { return GameData.ResourcesConversionData != null && GameData.ResourcesConversionData.CurrentJobs != null; } }

        public ResourcesConversionJob CurrentJob
        {
            get
            {
                // The first job in the list, or null when the list is missing or empty.
                return GameData.ResourcesConversionData.CurrentJobs != null ? GameData.ResourcesConversionData.CurrentJobs.FirstOrDefault() : null;
            }
        }

        public System.Collections.Generic.List<Data.ResourcesConversionJob> CurrentJobs
        {
            get
            {
                return GameData.ResourcesConversionData.CurrentJobs;
            }
        }
    }

    public class ResourcesConversionWrapper : ResourcesConversionWrapperReadOnly
    {
        public ResourcesConversionWrapper(User user, ResourceWrapper resources, NotificationsWrapper notifications)
            : base(user, resources, notifications)
        {
        }

        public long IncrementJobId()
        {
            // Postfix: it returns the current counter and then increments it. Example: NextJobId 7
            // returns 7 and leaves 8.
            return GameData.ResourcesConversionData.NextJobId++;
        }

        /// <summary>
        /// Returns true only when it created the list. An existing list, even an empty one, is left
        /// alone.
        /// </summary>
        public bool InitIfNeeded()
        {
            if(GameData.ResourcesConversionData.CurrentJobs != null)
                return false;

            GameData.ResourcesConversionData.CurrentJobs = new System.Collections.Generic.List<ResourcesConversionJob>();

            return true;
        }

        /// <summary>
        /// Output is credited in every case. Removal applies only to timed jobs, and only when this
        /// exact instance is the first in the list with that output type, since == compares
        /// references here.
        /// </summary>
        public void FinishJob(ResourcesConversionJob job, bool instantJob)
        {
            Resources.Add(job.OutResources);
            Notifications.FinishConversionJob();

            if (!instantJob && GameData.ResourcesConversionData.CurrentJobs.FirstOrDefault(j => j.OutResourceTypeId == job.OutResourceTypeId) == job)
            {
                GameData.ResourcesConversionData.CurrentJobs.Remove(job);
            }
        }

        /// <summary>
        /// Takes back only the output. Refunding the input is up to the caller.
        /// </summary>
        public void UndoJob(ResourcesConversionJob job)
        {
            Resources.Substract(job.OutResources);
        }
    }
}
