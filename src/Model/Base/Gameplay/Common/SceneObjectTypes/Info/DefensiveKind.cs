/*
 * Kinds of defensive object, numbered implicitly 0 to 10. NotSet is 10, so a default-initialized
 * value reads as Wall, not NotSet.
 */
namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info

{
    public enum DefensiveKind

    {

        Wall,

        Gate,

        Tower,

        Road,

        DefenseObjects,

        Flag,

        Robot,

        Holidays,

        Military,

        Decor,

        NotSet

    }

}
