/*
 * The order in which a layout fills controls: Natural (0) or Reverse.
 */
namespace Assets.Views.NGUI.Extensions.Layouts.Virtual.LayoutEngines {
    //-------------------------------------------------------------------
    public enum ControlsFillType {
        Natural = 0,
        Reverse
    }
}
