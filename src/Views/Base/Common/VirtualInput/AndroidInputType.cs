/*
 * Input field kinds numbered from 1 to 4, so 0 names no member.
 */
namespace Assets.Views.Base.Common.VirtualInput {
    public enum AndroidInputType {
        SingleLine = 1,
        MultiLine,
        Password,
        Number
    }
}
