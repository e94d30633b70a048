/*
 * Has registration types: Unknown is 0, the default, and StartNow is 1.
 */
namespace Assets.Model.Base.Gameplay.Users.Data
{
    public enum UserRegType
    {
        Unknown = 0,
        StartNow = 1
    }
}
