/*
 * Builds NGUI layers for a layer manager. Init finds the scene's UIRoot and loads the camera
 * prefab. InitLayer turns a root object into a panel with a global depth, a render layer and a
 * layer camera. Add places a prefab instance or an existing object under a parent and anchors it
 * or gives it a depth. InitLayer clones the prefab that Init loads, and MainRoot reads Init's
 * UIRoot, so Init comes first.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Navigation;
using UnityEngine;
using Assets.Views.Base.Common.Managing;
using Assets.Views.NGUI.Controls;
using Object = UnityEngine.Object;

namespace Assets.Views.NGUI.Extensions.Navigation {
    public class LayerManagerViewNGUI : ILayerManagerView {
        /// <summary>
        /// Resources path of the prefab that new layer cameras are cloned from.
        /// </summary>
        public const string PathCamera = "Prefabs/Controls/UICamera";
        private UIRoot _uiRoot;
        private GameObject _cameraPrefab;

        public GameObject MainRoot { get { return _uiRoot.gameObject; } }

        /// <summary>
        /// A widget is anchored to root; an object with only a panel gets the global depth instead;
        /// a null object is ignored.
        /// </summary>
        public void InitGameObject(GameObject root, GameObject obj, int depth) {
            if (obj != null) {
                var widget = obj.GetComponent<UIWidget>();
                if (widget != null) {
                    widget.SetAnchor(root, -1, 0, 1, 0);
                    // Anchors are recomputed only when the widget is enabled, not every frame.
                    widget.updateAnchors = UIRect.AnchorUpdate.OnEnable;

                } else {
                    var panel = obj.GetComponent<UIPanel>();
                    if (panel != null) {
                        panel.HasGlobalDedth = true;
                        panel.GlobalDepth = depth;
                    }
                }
            }
        }

        public GameObject Add(GameObject parent, GameObject target, bool isPrefab, int depth) {
            GameObject result;

            if (isPrefab) {
                // A prefab is instantiated under parent; otherwise target itself goes to
                // AddChildInstance and is returned.
                result = parent.AddChildWithInit(target);
            } else {
                parent.AddChildInstance(target);
                result = target;
            }

            // A negative depth skips anchoring and depth setup, leaving the object as it was
            // added.
            if (depth >= 0) InitGameObject(parent, result, depth);

            return result;
        }

        public void Init() {
            _uiRoot = Object.FindObjectOfType<UIRoot>();

            // Without a UIRoot, the camera prefab is not loaded.
            if (_uiRoot == null || _uiRoot.gameObject == null) return;

            _cameraPrefab = Resources.Load<GameObject>(PathCamera);
        }

        public Camera InitLayer(GameObject root, string layerName, int depth) {
            var layer = LayerMask.NameToLayer(layerName);
            // NameToLayer returns -1 for an unknown name, so the layer is left unchanged and no
            // camera is created for it.
            if (layer != -1) {
                root.SetLayer(layer);
            }

            var panel = root.GetComponent<UIPanel>();
            if (panel == null) panel = root.AddComponent<UIPanel>();
            panel.HasGlobalDedth = true;
            panel.GlobalDepth = depth;

            // An existing UICamera under root is reused; a new one is cloned only when none is
            // found.
            var uiCamera = root.GetChildComponent<UICamera>();
            if (!uiCamera) {
                 uiCamera = TryCreateLayerCamera(root, layerName, _cameraPrefab);
            }

            if (uiCamera) {
                uiCamera.cachedCamera.depth = depth;
            }

            // The returned Camera is the first child Camera found, possibly null, and it is
            // disabled unless its object carries a CameraActivityController.
            var uiCameraChild = root.GetChildComponent<Camera>();
            if (uiCameraChild)
            {
                if (!uiCameraChild.gameObject.GetComponent<CameraActivityController>())
                    uiCameraChild.enabled = false;
            }

            return  uiCameraChild;
        }

        public Vector2 GetRootSize(GameObject layerRoot) {
            var panel = layerRoot.GetComponent<UIPanel>();
            if (panel == null) {
                Debug.LogError("Root is not UIPanel!");
                // A root without a panel logs an error and yields a zero size.
                return new Vector2();
            }
            // NGUI orders localCorners bottom-left, top-left, top-right, bottom-right. Example: x
            // from -400 to 400 and y from -300 to 300 give 800 by 600.
            var corners = panel.localCorners;
            var width = corners[2].x - corners[1].x;
            var height = corners[1].y - corners[0].y;

            return new Vector2(width, height);
        }

        private UICamera TryCreateLayerCamera(GameObject root, string name, GameObject camPrefab) {
            var layer = LayerMask.NameToLayer(name);
            // GetMask returns this layer's bit (layer 9 gives 512), so the camera draws and
            // receives events for this layer only.
            var mask = LayerMask.GetMask(name);

            if (layer == -1) return null;

            var cam = Object.Instantiate(camPrefab);
            if (!cam) return null;
            cam.name = string.Format("{0}Camera", name);
            var uiCamera = cam.GetComponent<UICamera>();

            uiCamera.cachedCamera.cullingMask = mask;
            uiCamera.eventReceiverMask = mask;
            cam.layer = layer;
            cam.transform.parent = root.transform;
            // Assigning a parent keeps world scale and alters local scale, so the scale is reset
            // to one afterwards.
            uiCamera.transform.localScale = Vector3.one;

            return uiCamera;
        }
    }
}
