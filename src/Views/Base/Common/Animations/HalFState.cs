namespace Assets.Views.Base.Common.Animations
{
    /// <summary>
    /// A step of a unit's battle schedule, as the SubBattleController.AnimationState it plays.
    /// </summary>
    public enum HalFState
    {
        Move = (int)SubBattleController.AnimationState.Run,
        Defend = (int)SubBattleController.AnimationState.TakeHit,
        Attack = (int)SubBattleController.AnimationState.Attack,
        DeathAttack = Attack,
        Fatality = (int)SubBattleController.AnimationState.Fatality
    }
}
