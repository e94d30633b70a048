/*
 * Checks membership in a layer by LayerId and has explicit Bind and Unbind calls.
 */
namespace Assets.ViewModel.Base.Common.Navigation 
{
    public interface ILayerStateListener
    {
        bool IsOnLayer(LayerId layerId);
        void Bind();
        void Unbind();
    }
}
