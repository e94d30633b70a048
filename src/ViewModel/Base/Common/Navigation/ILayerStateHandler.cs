/*
 * Applies an on or off state to a layer and reports whether the layer is active.
 */
namespace Assets.ViewModel.Base.Common.Navigation 
{
    public interface ILayerStateHandler
    {
        void  ApplyLayerState(bool state);
        bool  Active { get; }
    }
}
