/*
 * Starts a resource conversion, either instant or timed. First Validate reads the static job type,
 * works out the input and output amounts, and checks the limits. It stores its results in fields
 * that PreEdit, Edit and Undo depend on, so it has to run before them. PreEdit applies the change
 * locally straight away. Edit then reconciles with the server's price and job, and Undo rolls back
 * the local change.
 */
using System.Linq;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.ResourcesConversion.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.ResourcesConversion
{
    public class StartResourceConversionJobCmd : UserEditCmd<StartResourceConversionJobCmd.Input, StartResourceConversionJobCmd.Output>
    {
        private ResourcesConversionJob _job;
        private ResourcesConversionJobType _jobType;
        private Common.Resources _inResources;
        private Common.Resources _outResources;
        private bool _instantJob;

        public StartResourceConversionJobCmd(int typeId, int scaleFactor)
        {
            const string commandName = "StartConversionJob";

            var input = new Input
                {
                    TypeId = typeId,
                    ScaleFactor = scaleFactor,
                };

            Init(commandName, input);
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            _jobType = StaticData.Current.ResourcesConversionData.GetType(input.TypeId);

            if (_jobType == null)
            {
                throw new ClientLogicException(ErrorCode.ResourcesConversion_TypeNotFound, "Conversion type not found");
            }

            // A job with no duration, or a zero duration, counts as instant, and PreEdit then
            // finishes it at once.
            _instantJob = (_jobType.DurationHours == null || _jobType.DurationHours == 0);

            var currentJobs = user.ResourcesConversion.CurrentJobs;
            // Only one timed job per output resource type may run at once. Instant jobs skip this
            // check.
            if (!_instantJob && currentJobs != null && currentJobs.Any(x => x.OutResourceTypeId == _jobType.OutResourceTypeId))
            {
                throw new ClientLogicException(ErrorCode.ResourcesConversion_JobAlreadyInProgress, "Another job is already in progress");
            }

            // The scale factor is only checked for instant jobs. Timed jobs ignore it entirely.
            if (_instantJob)
            {
                if (input.ScaleFactor < 1)
                {
                    throw new ClientLogicException(ErrorCode.ResourcesConversion_InvalidScaleFactor, "Invalid scale factor for instant job");
                }
            }

            _inResources = _jobType.InResources;
            _outResources = _jobType.OutResources;
            // Example: factor 3 multiplies both input and output by three. Factor 1 keeps the
            // static amounts.
            if (_instantJob && input.ScaleFactor > 1)
            {
                _inResources = Common.Resources.Scale(_inResources, input.ScaleFactor);
                _outResources = Common.Resources.Scale(_outResources, input.ScaleFactor);
            }

            if (!user.Resources.IsEnough(_inResources))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources to start given connection");
            }

            // The storage limits are worked out at the user's normalization time, not at
            // wall-clock time.
            var limits = Normalization.NEventBase.CalculateSectorResources(user, user.Normalization.Time, false).Limit;

            // A clone, so this projection leaves the user's real resources untouched.
            var resAfter = user.Resources.Raw.Clone();
            // A timed job with the same output type was already rejected above, so this state can
            // only be found for an instant job. Its pending output is added so the projection
            // counts it.
            var state = currentJobs == null ? null : currentJobs.FirstOrDefault(j => j.OutResourceTypeId == _jobType.OutResourceTypeId);
            if (state != null)
                resAfter.Add(state.OutResources);
            resAfter.Add(_outResources);
            resAfter.Substract(_inResources);

            // Checks the projected totals against the storage limits through CanSubstract, before
            // any resources are spent.
            if (!limits.CanSubstract(resAfter))
            {
                throw new ClientLogicException(ErrorCode.ResourcesConversion_StorageLimitWillBeExceeded, "Storage limit will be exceeded after conversion");
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            // Charges the possibly scaled input before the job exists. Undo reverses this with
            // Add.
            user.Resources.Substract(_inResources);

            _job = new ResourcesConversionJob
            {
                TypeId = _jobType.Id,
                InResources = _inResources,
                OutResources = _outResources,
                OutResourceTypeId = _jobType.OutResourceTypeId,
            };

            // An instant job pays out through FinishJob and never goes into the list. A timed job
            // gets an id and times, and is then appended.
            if (_instantJob)
            {
                user.ResourcesConversion.FinishJob(_job, _instantJob);
            }
            else
            {
                _job.Id = user.ResourcesConversion.IncrementJobId();
                _job.ConversionStartTime = user.Normalization.Time;
                // Example: a 4-hour type started at 10:00 normalization time finishes at 14:00.
                // DurationHours is non-null here because the job is not instant.
                _job.ConversionFinishTime = user.Normalization.Time.AddHours(_jobType.DurationHours.Value);
                // Runs before Add because the list may still be null for a user who never
                // converted before.
                user.ResourcesConversion.InitIfNeeded();
                user.ResourcesConversion.CurrentJobs.Add(_job);
            }

            user.ResourcesConversion.ResourcesConversionJobChanged.Enqueue();
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            // When the server's price differs, the local charge is refunded and the server price
            // is charged in its place.
            if(_inResources.NotEquals(output.Price))
            {
                user.Resources.Add(_inResources);
                user.Resources.Substract(output.Price);
            }

            if (!_instantJob)
            {
                // Updating the same instance keeps the list entry added in PreEdit, which now
                // holds the server's id and times. output.Job must be present for timed jobs.
                _job.Update(user, output.Job);
                AppModel.LocalNotifications.ScheduleResourcesConversion(output.Job.ConversionFinishTime.Value);
            }
        }

        /// <summary>
        /// Refunds the input. For an instant job it takes back the output already credited, and for
        /// a timed job it removes the job object from the list. It always returns false.
        /// </summary>
        protected override bool Undo(UserEditContext user, Input input)
        {
            user.Resources.Add(_inResources);
            if (_instantJob)
            {
                user.ResourcesConversion.UndoJob(_job);
            }
            else
            {
                user.ResourcesConversion.CurrentJobs.Remove(_job);
            }
            user.ResourcesConversion.ResourcesConversionJobChanged.Enqueue();
            return false;
        }

        public class Input
        {
            [Json("i")]
            public int TypeId;

            /// <summary>
            /// Defaults to 1, though the constructor always sets it.
            /// </summary>
            [Json("f")]
            public int ScaleFactor = 1;
        }

        public class Output
        {
            [Json("j")]
            public ResourcesConversionJob Job;

            [Json("p")]
            public Common.Resources Price;
        }
    }
}
