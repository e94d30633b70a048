/*
 * Origin screens: LoginScreen is 0 and so the default, and MidSessionScreen is 1.
 */
namespace Assets.Model.Base.Gameplay.Logging

{
    public enum FromId

    {

        LoginScreen = 0,

        MidSessionScreen = 1

    }

}
