/*
 * After the preview module loads, sets CustomPath on the Path of every LevelPreviewManagerBinding
 * on the loaded instance and its children, inactive ones included. The handler is added in Awake
 * and removed in OnDestroy; an empty CustomPath leaves the paths as loaded.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Views.Base.Common.Managing;
using Assets.Views.Nords.Controls.Bindings;

namespace Assets.Views.Nords.Controls.Utils
{
	public class LevelPreviewPathChanger : UnityEngine.MonoBehaviour
	{
		public ModuleLoader PreviewLoader;
		public string CustomPath;

		private void Awake()
		{
			if (PreviewLoader != null)
			{
				PreviewLoader.ModuleLoaded += OnPreviewLoaded;
			}
		}

		private void OnDestroy()
		{
			if (PreviewLoader != null)
			{
				PreviewLoader.ModuleLoaded -= OnPreviewLoaded;
			}
		}

		private void OnPreviewLoaded()
		{
			if (PreviewLoader == null || PreviewLoader.Instance == null)
			{
				return;
			}

			List<LevelPreviewManagerBinding> managers = PreviewLoader.Instance.GetComponentsInChildren<LevelPreviewManagerBinding>(true).ToList();
			// The root's own binding is added too; a null result for a root without one is skipped
			// in the loop.
			managers.Add(PreviewLoader.Instance.GetComponent<LevelPreviewManagerBinding>());

			if (string.IsNullOrEmpty(CustomPath))
			{
				return;
			}


			foreach (LevelPreviewManagerBinding binding in managers)
			{
				if (binding != null)
				{
					binding.Path.SetPath(CustomPath);
				}
			}

		}
	}
}
