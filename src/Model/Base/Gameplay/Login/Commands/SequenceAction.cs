/*
 * Outcomes for a step in a sequence: Proceed 0, Stop 1 and Rollback 2.
 */
namespace Assets.Model.Base.Gameplay.Login.Commands

{
    public enum SequenceAction

    {

        Proceed,

        Stop,

        Rollback

    }

}
