/*
 * Builds the UI layer hierarchy. It has Init and a main root, sets up a camera for each layer from
 * a name and a depth, adds objects or prefabs under a parent at a depth, and measures a layer
 * root.
 */
using Assets.ViewModel.Base.Common.Navigation;
using UnityEngine;


namespace Assets.ViewModel.Base.Common.Navigation 
{
    public interface ILayerManagerView
    {
        void Init();

        GameObject MainRoot { get; }

        GameObject       Add(GameObject parent, GameObject target, bool isPrefab, int depth);
        Camera           InitLayer(GameObject layer, string layerName, int depth);
        Vector2          GetRootSize(GameObject layerRoot);
    }
}
