/*
 * Has setting states where 0 is Undefined, so Disabled is 1 here but 0 in LocalSettingState.
 */
namespace Assets.Model.Base.Gameplay.Users
{
    public enum SettingState
    {
        Undefined = 0,
        Disabled = 1,
        Enabled = 2
    }
}
