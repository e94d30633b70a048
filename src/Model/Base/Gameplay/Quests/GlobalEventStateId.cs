/*
 * Global event states: Creating at 0, the default, and Active at 1.
 */
namespace Assets.Model.Base.Gameplay.Quests

{
    public enum GlobalEventStateId

    {

        Creating,


        Active

    }

}
