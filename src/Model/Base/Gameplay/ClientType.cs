/*
 * Client kinds numbered 0 to 3, with Unknown = 0 as the default and MobileChina kept apart from
 * Mobile.
 */
namespace Assets.Model.Base.Gameplay
{
    public enum ClientType
    {
        Unknown = 0,
        Web = 1,
        Mobile = 2,
        MobileChina = 3
    }
}
