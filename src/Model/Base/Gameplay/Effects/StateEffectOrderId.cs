/*
 * Stages of effect syncing between owner and target, numbered 0 to 4, with Active set apart at
 * 100.
 */
namespace Assets.Model.Base.Gameplay.Effects

{
    public enum StateEffectOrderId

    {

        ApplyInOwner = 0,

        SyncToTargetInProgress = 1,

        SyncInTarget = 2,

        SuccessSyncInOwner = 3,

        FailedSyncInOwner = 4,

        Active = 100

    }

}
