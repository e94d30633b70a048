/*
 * Input styles numbered from 1: Stormfall is 1 and Nords is 2.
 */
namespace Assets.Views.Base.Common.VirtualInput {
    public enum StyleType {
        Stormfall = 1,
        Nords,
    }
}
