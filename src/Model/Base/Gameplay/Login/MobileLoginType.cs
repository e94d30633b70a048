/*
 * Mobile login kinds: None at 0, then Guest and Facebook.
 */
namespace Assets.Model.Base.Gameplay.Login

{
    public enum MobileLoginType

    {

        None,

        Guest,

        Facebook

    }

}
