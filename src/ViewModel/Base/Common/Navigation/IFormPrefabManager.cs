/*
 * Manages form GameObjects: it gets instances and prefabs by path, activates an instance, and
 * destroys one while returning a bool result.
 */
using UnityEngine;


namespace Assets.ViewModel.Base.Common.Navigation 
{
    public interface IFormPrefabManager
    {
        GameObject GetInstance(string path);
        GameObject GetPrefab(string usualPath);
        void ActivateInstance(GameObject formObj);
        bool DerstoyInstance(GameObject fgo);
    }
}
