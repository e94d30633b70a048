/*
 * Platform ids with Unknown = 0 as the default; the numbering differs from DeviceOSId, where iOs
 * is 1 and Android is 2.
 */
namespace Assets.Model.Base.Gameplay
{
    public enum PlatformId
    {
        Unknown = 0,
        Web = 1,
        iOS = 2,
        Android = 3
    }
}
