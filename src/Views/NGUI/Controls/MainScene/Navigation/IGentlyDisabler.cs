/*
 * Turns a gentle disabled state on or off and reports whether it is on.
 */
namespace Assets.Views.NGUI.Controls.MainScene.Navigation
{
    public interface IGentlyDisabler
    {
        bool GentlyDisabled { get; }
        
        void EnableGently();
        void DisableGently();
    }
}
