/*
 * Device operating system ids, with None = 0 as the default value.
 */
namespace Assets.Model.Base.Common.Settings
{
    public enum DeviceOSId
    {
        None = 0,

        iOs = 1,

        Android = 2,
    }
}
