/*
 * When a resources conversion job's time is reached, finishes the job through the conversion
 * manager with the flag false. It then queues the job-changed event so that listeners see the
 * result.
 */
using System;
using Assets.Model.Base.Gameplay.ResourcesConversion.Data;

namespace Assets.Model.Base.Gameplay.Normalization
{
    public class NEventResourcesConversionFinished : NEvent
    {
        private readonly ResourcesConversionJob _job;

        public NEventResourcesConversionFinished(ResourcesConversionJob job, DateTime time) : base(time)
        {
            _job = job;
        }

        protected override void PostProcess(UserEditContext user, DateTime fromTime)
        {
            user.ResourcesConversion.FinishJob(_job, false);

            user.ResourcesConversion.ResourcesConversionJobChanged.Enqueue();
        }
    }
}
