/*
 * Draws tower layers through a dedicated camera into an off-screen texture sized to the UI's
 * virtual screen, and shows that texture on a set of layer objects, optionally softened by a
 * two-pass blur. Textures and the material are created in OnEnable or Start and released in
 * OnDisable, and _isInit keeps them from being created twice.
 */
using Assets.Views.NGUI.Extensions.Cameras;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.MainScene.Map.Towers
{
    public class GlobalMapTowerRenderController : MonoBehaviour
    {
        public Camera MainCamera;
        public Camera TowerRenderCamera;

        public float BlurSpread = 1f;
        public GameObject[] TowersRenders;
        public Shader ReplaceShader;

        public bool NeedBlur;
        public float SizeMult = 1f;

        public RenderTextureFormat RenderTextureFormat;
        public FilterMode RenderTextureFilter = FilterMode.Bilinear;


        private RenderTexture _renderTexTemp;
        private RenderTexture _renderTexTowers;

        private bool _isInit;
        private Material _blurMaterial;

        private Vector2 _size;

        #region MonoBehaviour
        protected void Start()
        {
            if (!_isInit) Init();
        }

        private void Init()
        {
            // Without a UIRoot, Init returns with _isInit still false, so the next OnEnable or
            // Start tries again.
            UIRoot uiRoot = UIRoot.list != null && UIRoot.list.Count > 0 ? UIRoot.list[0] : null;
            if (!uiRoot)
            {
                Debug.LogError("Not find UIRoot");
                return;
            }
            // Screen size scaled by the root's pixel size adjustment. The textures and every layer
            // use this size.
            _size = CalculateSize(uiRoot);

            _renderTexTowers = new RenderTexture((int)_size.x, (int)_size.y, 24, RenderTextureFormat)
            {
                hideFlags = HideFlags.HideAndDontSave,
                filterMode = RenderTextureFilter,
                name = "_renderTexTowers"
            };

            CopyCamZoom();

            TowerRenderCamera.targetTexture = _renderTexTowers;

            // An empty tag makes the camera draw every object with the replacement shader.
            if (ReplaceShader)
                TowerRenderCamera.SetReplacementShader(ReplaceShader, string.Empty);

            foreach (var edgeLayer in TowersRenders)
            {
                InitTowerRenderLayer(edgeLayer);
            }

            if (NeedBlur)
            {
                InitBlur();
            }

            _isInit = true;
        }

        private static Vector2 CalculateSize(UIRoot root)
        {
            var size = NGUITools.screenSize;
            size *= root.GetPixelSizeAdjustment(Mathf.RoundToInt(size.y));
            return size;
        }

        /// <summary>
        /// Copies the main camera's zoom once, when Init runs.
        /// </summary>
        private void CopyCamZoom()
        {
            var camZoom = TowerRenderCamera.GetComponent<CameraZoom>();
            var mainCamera = MainCamera.GetComponent<CameraZoom>();
            if (camZoom && mainCamera)
            {
                camZoom.PerformZoomChange(mainCamera.Zoom);
            }
        }

        /// <summary>
        /// Skips layers without a renderer or material. Otherwise it scales the layer to the
        /// texture size, gives it the texture and, when its shader has _TexSize, passes that size
        /// times SizeMult.
        /// </summary>
        private void InitTowerRenderLayer(GameObject edgeLayer)
        {
            if (!edgeLayer || !edgeLayer.GetComponent<Renderer>() || !edgeLayer.GetComponent<Renderer>().material) return;

            edgeLayer.SetActive(true);
            edgeLayer.transform.localScale = _size;
            edgeLayer.GetComponent<Renderer>().material.mainTexture = _renderTexTowers;
            if (edgeLayer.GetComponent<Renderer>().material.HasProperty("_TexSize"))
            {
                edgeLayer.GetComponent<Renderer>().material.SetVector("_TexSize", new Vector4(_size.x * SizeMult, _size.y * SizeMult, 0, 0));
            }
        }

        /// <summary>
        /// After Clear destroys it, _blurMaterial tests false under Unity's destroyed-object check,
        /// so the blur is rebuilt on re-enable. The temp texture needs no depth buffer.
        /// </summary>
        private void InitBlur()
        {
            if (_blurMaterial) return;

            _renderTexTemp = new RenderTexture((int)_size.x, (int)_size.y, 0, RenderTextureFormat)
            {
                hideFlags = HideFlags.HideAndDontSave,
                filterMode = RenderTextureFilter,
                name = "_renderTexTemp"
            };
            var blur = Shader.Find("Braredex/SeparableBlur");
            _blurMaterial = new Material(blur)
                                {
                                    hideFlags = HideFlags.DontSave
                                };
        }

        /// <summary>
        /// Detaches the textures from the camera and layers before destroying them, then resets
        /// _isInit so that OnEnable rebuilds everything.
        /// </summary>
        private void Clear()
        {
            TowerRenderCamera.targetTexture = null;

            foreach (var edgeLayer in TowersRenders)
            {
                if (!edgeLayer || !edgeLayer.GetComponent<Renderer>() || !edgeLayer.GetComponent<Renderer>().material) continue;
                edgeLayer.GetComponent<Renderer>().material.mainTexture = null;
            }

            if (_blurMaterial)
            {
                _blurMaterial.mainTexture = null;
                DestroyImmediate(_blurMaterial);
            }

            ReleaseRenderTexture(_renderTexTowers);
            ReleaseRenderTexture(_renderTexTemp);

            _isInit = false;
        }

        private static void ReleaseRenderTexture(RenderTexture renderTexture)
        {
            if (!renderTexture) return;
            renderTexture.Release();
            DestroyImmediate(renderTexture);
        }

        /// <summary>
        /// OnEnable runs before Start, so Start usually finds _isInit already set.
        /// </summary>
        private void OnEnable()
        {
            if (!_isInit) Init();
        }
        private void OnDisable()
        {
            Clear();
        }

        /// <summary>
        /// Unity calls this after the camera it sits on renders. It blurs vertically from the tower
        /// texture into the temp texture, then horizontally back again. Each offset is BlurSpread
        /// texels, for example 1 / 1080 in UV for a texture 1080 pixels high.
        /// </summary>
        private void OnPostRender()
        {
            if (NeedBlur && _blurMaterial)
            {
                Graphics.SetRenderTarget(_renderTexTemp);
                GL.Clear(false, true, new Color(0, 0, 0, 0));
                _blurMaterial.SetVector("offsets", new Vector4(0, BlurSpread * 1f / _renderTexTowers.height, 0, 0));
                Graphics.Blit(_renderTexTowers, _renderTexTemp, _blurMaterial);

                Graphics.SetRenderTarget(_renderTexTowers);
                // The target can be cleared because its contents are already held in the temp
                // texture.
                GL.Clear(true, true, new Color(0, 0, 0, 0));
                _blurMaterial.SetVector("offsets", new Vector4(BlurSpread * 1f / _renderTexTowers.width, 0, 0, 0));
                Graphics.Blit(_renderTexTemp, _renderTexTowers, _blurMaterial);
            }
        }
        #endregion
    }
}
