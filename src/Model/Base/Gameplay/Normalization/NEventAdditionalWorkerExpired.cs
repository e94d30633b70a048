/*
 * After normalizing up to a worker's expiry, removes that expiry time from construction data and
 * recomputes workers.
 */
namespace Assets.Model.Base.Gameplay.Normalization {
    using System;

    public class NEventAdditionalWorkerExpired : NEvent {
        public NEventAdditionalWorkerExpired(DateTime time) : base(time) {
        }

        protected override void PostProcess(UserEditContext user, DateTime fromTime) {
            user.ConstructionData.AdditionalWorkersExpireDateTimes.Remove(Time);
            user.Workers.Update();
        }
    }
}
