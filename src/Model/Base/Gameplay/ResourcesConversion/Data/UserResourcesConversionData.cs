/*
 * Holds a user's resource conversion state as JSON DTOs: a job counter and a list of jobs, each
 * with type, times, input and output resources. Both types take part in the updatable pattern.
 * Update copies a server version into the local object, and CalcHash folds the fields into one int
 * so states can be compared.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Common;
using Json;

namespace Assets.Model.Base.Gameplay.ResourcesConversion.Data
{
    public class ResourcesConversionJob : IUpdatable<ResourcesConversionJob>
    {
        [Json("i")]
        public long Id;

        [Json("t")]
        public int TypeId;

        [Json("s")]
        public DateTime? ConversionStartTime;

        [Json("f")]
        public DateTime? ConversionFinishTime;

        [Json("c")]
        public Common.Resources InResources;

        [Json("o")]
        public Common.Resources OutResources;

        [Json("r")]
        public ResourceTypeId? OutResourceTypeId;

        /// <summary>
        /// Every field is copied over, including Id. The resource objects are assigned, not cloned,
        /// so both jobs then point to the same Resources instances.
        /// </summary>
        public void Update(UserEditContext user, ResourcesConversionJob other)
        {
            Id = other.Id;
            TypeId = other.TypeId;
            ConversionStartTime = other.ConversionStartTime;
            ConversionFinishTime = other.ConversionFinishTime;
            InResources = other.InResources;
            OutResources = other.OutResources;
            OutResourceTypeId = other.OutResourceTypeId;
        }

        /// <summary>
        /// Multiply by 397 and XOR for each field, in a fixed order. A null resource, or a nullable
        /// that has no value, adds 0.
        /// </summary>
        public int CalcHash()
        {
            var hash = Id.GetHashCode();
            hash = (hash*397) ^ TypeId;
            hash = (hash*397) ^ ConversionStartTime.GetHashCode();
            hash = (hash*397) ^ ConversionFinishTime.GetHashCode();
            hash = (hash*397) ^ (InResources == null ? 0 : InResources.GetHashCode());
            hash = (hash*397) ^ (OutResources == null ? 0 : OutResources.GetHashCode());
            hash = (hash*397) ^ OutResourceTypeId.GetHashCode();
            return hash;
        }
    }

    public class UserResourcesConversionData : IUpdatable<UserResourcesConversionData>
    {
        [Json("i")]
        public long NextJobId;

        [Json("c")]
        public ResourcesConversionJob CurrentJob;

        [Json("j")]
        public List<ResourcesConversionJob> CurrentJobs;

        /// <summary>
        /// The job list is merged by matching Id. Both callbacks passed to UpdateAll raise the same
        /// ResourcesConversionJobChanged event.
        /// </summary>
        public void Update(UserEditContext user, UserResourcesConversionData other)
        {
            NextJobId = other.NextJobId;
            UpdatableUtils.UpdateAll(user, ref CurrentJobs, other.CurrentJobs,
                (t, o) => t.Id == o.Id,
                (u, j) => u.ResourcesConversion.ResourcesConversionJobChanged.Enqueue(),
                (u, j) => u.ResourcesConversion.ResourcesConversionJobChanged.Enqueue());
        }

        /// <summary>
        /// Only NextJobId and the job list feed the hash, and a null list counts as 0.
        /// </summary>
        public int CalcHash()
        {
            var hash = NextJobId.GetHashCode();
            hash = (hash*397) ^ (CurrentJobs == null ? 0 : UpdatableUtils.CalcHash(CurrentJobs, i => i.CalcHash()));
            return hash;
        }
    }
}
