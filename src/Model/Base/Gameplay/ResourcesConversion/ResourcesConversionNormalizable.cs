/*
 * Supplies the normalization step with the next resource conversion that has finished by a given
 * time. It is a lazily created singleton that keeps no state. It scans the user's timed jobs and
 * returns an event for the one that finishes first.
 */
using System;
using Assets.Model.Base.Gameplay.Normalization;

namespace Assets.Model.Base.Gameplay.ResourcesConversion
{
    public class ResourcesConversionNormalizable : INormalizable
    {
        private static ResourcesConversionNormalizable _instance;
        private static readonly object SyncObj = new object();

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test keeps two racing threads from both building one.
        /// </summary>
        public static ResourcesConversionNormalizable Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new ResourcesConversionNormalizable();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Each qualifying job lowers time to its own finish time, so later jobs must finish no
        /// later than that to win. Example: limit 10, finishes 5, 3, 7: picks 5, then 3; 7 is
        /// skipped. Ties go to the later job in the list.
        /// </summary>
        public INEvent GetNextEvent(UserEditContext user, DateTime time)
        {
            if (!user.ResourcesConversion.HasData)
            {
                return null;
            }

            Data.ResourcesConversionJob eventJob = null;

            foreach (var stateJob in user.ResourcesConversion.CurrentJobs)
            {
                // Jobs without a finish time are never picked.
                if(stateJob.ConversionFinishTime == null || stateJob.ConversionFinishTime.Value > time)
                    continue;

                eventJob = stateJob;
                time = stateJob.ConversionFinishTime.Value;
            }

            return eventJob == null || eventJob.ConversionFinishTime > time
                        ? null
                        : new NEventResourcesConversionFinished(eventJob, time);
        }
    }
}
