/*
 * Has local setting states numbered 0 to 3, and Disabled is the zero default.
 */
namespace Assets.Model.Base.Gameplay.Users
{
    public enum LocalSettingState
    {
        Disabled = 0,
        Enabled = 1,
        TurnOff = 2,
        TurnOn = 3,
    }
}
