/*
 * Account kinds, with Guest at 0, so an unset value reads as Guest.
 */
namespace Assets.Model.Base.Gameplay.Login

{
    public enum AccountType

    {

        Guest = 0,

        Authorized

    }

}
