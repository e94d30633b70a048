/*
 * Lookups over conversion job types read from JSON. Both methods work only once ConversionJobTypes
 * is non-null.
 */
using System.Collections.Generic;
using System.Linq;
using Json;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticResourcesConversionData
    {
        public const int GoldMoneyJobTypeId = 100;

        [JsonAttribute("t")] public List<ResourcesConversionJobType> ConversionJobTypes;

        /// <summary>
        /// Overloads object.GetType by its int parameter, so a call with no argument still returns
        /// the runtime type. List.Find returns null when no id matches.
        /// </summary>
        public ResourcesConversionJobType GetType(int id)
        {
            return ConversionJobTypes.Find(t => t.Id == id);
        }

        public IEnumerable<ResourcesConversionJobType> GetJobsWithTime()
        {
            // Jobs with a null or non-positive duration are left out. The filter is lazy and runs
            // only when the result is enumerated.
            return ConversionJobTypes.Where(jobType => jobType.DurationHours != null && jobType.DurationHours > 0.0f);
        }
    }
}
