/*
 * Authentication options numbered implicitly 0 to 4; Default comes first and so is the default
 * value.
 */
namespace Assets.Model.Base.Gameplay.Login

{
    public enum AuthOption

    {



        Default,



        ClearLogin,



        InteractionRequired,



        ForceLogin,



        Support
    }

}
