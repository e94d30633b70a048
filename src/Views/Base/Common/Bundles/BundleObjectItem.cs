/*
 * Base of a per-asset load request inside a bundle. It keeps the asset's name, type and owning
 * bundle, and a one-shot error callback. The typed subclass fills the abstract hooks that store,
 * report and destroy the loaded object.
 */
using System;
using Assets.Model.Base.Gameplay.Login.Bundles;

using Object = UnityEngine.Object;

namespace Assets.Views.Base.Common.Bundles
{
	public abstract class BundleObjectItem
	{
		public event Action<string> OnError;
		
		public Asset.Types Type { get; private set; }

		public string ObjectName { get; private set; }

		public Bundle Bundle { get; private set; }

		public bool IsError { get; set; }

		public abstract bool IsLoaded { get; protected set; }

		public virtual bool HasSubscribers
		{
			get { return OnError != null; }
		}

		protected BundleObjectItem(Asset info, Bundle bundle)
		{
			ObjectName = info.Name;
			Type = info.Type;
			Bundle = bundle;
		}

		/// <summary>
		/// Fires OnError only when IsError is set, then drops all handlers and resets the flag, so
		/// each call reports at most once.
		/// </summary>
		protected void RaiseOnError()
		{
			if (IsError && OnError != null)
				OnError(ObjectName);

			OnError = null;
			IsError = false;
		}

		public virtual void RaiseEvents()
		{
			RaiseOnError();
		}

		public abstract void UnloadObject();

		public abstract void SetLoadedAsset(Object obj);

		/// <summary>
		/// Scene assets also get a GameObject-typed item, and the typed RaiseOnLoaded lets them
		/// complete without an object; any other type returns null.
		/// </summary>
		public static BundleObjectItem CreateBundleObjectItem(Bundle bundle, Asset asset)
		{
			switch (asset.Type)
			{
				case Asset.Types.GameObject:
					return new BundleObjectItem<UnityEngine.GameObject>(asset, bundle);
				case Asset.Types.Texture:
					return new BundleObjectItem<UnityEngine.Texture>(asset, bundle);
				case Asset.Types.Scene:
					return new BundleObjectItem<UnityEngine.GameObject>(asset, bundle);
			}

			return null;
		}
	}
}
