/*
 * Renders the tower camera into a screen-sized render texture and shows that texture on each layer
 * object in TowersRenders. Setup runs once from Start or OnEnable, guarded by _isInit. OnDisable
 * releases all resources so the next enable builds them again. When NeedBlur is set, OnPostRender
 * blurs the texture in place with two separable passes.
 */
using Assets.Views.Base.Common.Cameras;
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Map.Towers
{
	public class GlobalMapTowerRenderController : MonoBehaviour
	{
		public float BlurSpread = 1.0F;
		public float SizeMult = 1.0F;
		public Camera MainCamera;
		public Camera TowerRenderCamera;
		public GameObject[] TowersRenders;
		public Shader ReplaceShader;
		public bool NeedBlur;
		public RenderTextureFormat RenderTextureFormat = RenderTextureFormat.ARGB32;
		public FilterMode RenderTextureFilter = FilterMode.Bilinear;

		private RenderTexture _renderTexTemp;
		private RenderTexture _renderTexTowers;
		private bool _isInit;
		private Material _blurMaterial;
		private Vector2 _size;

		protected void Start()
		{
			if (!_isInit)
			{
				Init();
			}
		}

		private void Init()
		{
			// If no UIRoot exists, Init returns with _isInit still false. The next OnEnable
			// therefore tries again.
			UIRoot root = UIRoot.list != null && UIRoot.list.Count > 0 ? UIRoot.list[0] : null;
			if (!root)
			{
				Debug.LogError("Not find UIRoot");
				return;
			}

			// The size is NGUI's screen size scaled by the root's pixel adjustment. The tower
			// texture gets a 24-bit depth buffer.
			_size = CalculateSize(root);
			_renderTexTowers = new RenderTexture((int) _size.x, (int) _size.y, 24, RenderTextureFormat)
			{
				hideFlags = HideFlags.HideAndDontSave,
				filterMode = RenderTextureFilter,
				name = "_renderTexTowers"
			};

			// The main camera's zoom is copied only here, at setup time.
			CopyCamZoom();

			TowerRenderCamera.targetTexture = _renderTexTowers;

			if (ReplaceShader)
			{
				// With an empty tag, every object the tower camera draws is rendered with
				// ReplaceShader.
				TowerRenderCamera.SetReplacementShader(ReplaceShader, string.Empty);
			}

			foreach (var towersRender in TowersRenders)
			{
				InitTowerRenderLayer(towersRender);
			}

			if (NeedBlur)
			{
				InitBlur();
			}

			_isInit = true;
		}

		private static Vector2 CalculateSize(UIRoot root)
		{
			Vector2 size = NGUITools.screenSize;
			size *= root.GetPixelSizeAdjustment(Mathf.RoundToInt(size.y));
			return size;
		}

		private void CopyCamZoom()
		{
			var towerCamZoom = TowerRenderCamera.GetComponent<CameraZoom>();
			var cameraZoom = MainCamera.GetComponent<CameraZoom>();
			if (towerCamZoom && cameraZoom)
			{
				towerCamZoom.PerformZoomChange(cameraZoom.Zoom);
			}
		}

		/// <summary>
		/// Layers without a renderer or material are skipped. Each remaining layer is scaled to the
		/// texture's pixel size and textured with it. The layer also gets the size multiplied by
		/// SizeMult when its material has _TexSize.
		/// </summary>
		private void InitTowerRenderLayer(GameObject edgeLayer)
		{
			if (!edgeLayer || !edgeLayer.GetComponent<Renderer>() || !edgeLayer.GetComponent<Renderer>().material)
			{
				return;
			}
			edgeLayer.SetActive(true);
			edgeLayer.transform.localScale = _size;
			edgeLayer.GetComponent<Renderer>().material.mainTexture = _renderTexTowers;

			if (edgeLayer.GetComponent<Renderer>().material.HasProperty("_TexSize"))
			{
				edgeLayer.GetComponent<Renderer>().material.SetVector("_TexSize", new Vector4(_size.x * SizeMult, _size.y * SizeMult, 0, 0));
			}
		}

		private void InitBlur()
		{
			if (_blurMaterial)
			{
				return;
			}

			// The scratch texture for the first blur pass has no depth buffer.
			_renderTexTemp = new RenderTexture((int) _size.x, (int) _size.y, 0, RenderTextureFormat)
			{
				hideFlags = HideFlags.HideAndDontSave,
				filterMode = RenderTextureFilter,
				name = "_renderTexTemp"
			};

			var shader = Shader.Find("Braredex/SeparableBlur");
			_blurMaterial = new Material(shader)
			{
				hideFlags = HideFlags.DontSave
			};
		}

		/// <summary>
		/// Textures are detached from the camera and layers before being destroyed. A destroyed
		/// material tests as false, so InitBlur creates a new one on the next Init.
		/// </summary>
		private void Clear()
		{
			TowerRenderCamera.targetTexture = null;

			foreach (var towersRender in TowersRenders)
			{
				if (towersRender && towersRender.GetComponent<Renderer>() && towersRender.GetComponent<Renderer>().material)
				{
					towersRender.GetComponent<Renderer>().material.mainTexture = null;
				}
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
			if (!renderTexture)
			{
				return;
			}
			renderTexture.Release();
			DestroyImmediate(renderTexture);
		}

		private void OnEnable()
		{
			if (!_isInit)
			{
				Init();
			}
		}

		private void OnDisable()
		{
			Clear();
		}

		/// <summary>
		/// The first pass blurs vertically into the scratch texture, and the second blurs
		/// horizontally back into the tower texture. Offsets are one texel times BlurSpread; for
		/// example, a height of 768 with spread 1 gives 1/768.
		/// </summary>
		private void OnPostRender()
		{
			if (NeedBlur && _blurMaterial)
			{
				Graphics.SetRenderTarget(_renderTexTemp);
				GL.Clear(false, true, new Color(0, 0, 0, 0));
				_blurMaterial.SetVector("offsets", new Vector4(0, BlurSpread * 1.0f / _renderTexTowers.height, 0, 0));
				Graphics.Blit(_renderTexTowers, _renderTexTemp, _blurMaterial);

				Graphics.SetRenderTarget(_renderTexTowers);
				GL.Clear(true, true, new Color(0, 0, 0, 0));
				_blurMaterial.SetVector("offsets", new Vector4(BlurSpread * 1.0f / _renderTexTowers.width, 0, 0, 0));
				Graphics.Blit(_renderTexTemp, _renderTexTowers, _blurMaterial);
			}
		}
	}
}
