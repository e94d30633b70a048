/*
 * Typed load request that stores the loaded asset cast to T and, when its owner raises events,
 * reports any error first and then hands the object to OnLoaded once.
 */
using System;
using Assets.Model.Base.Gameplay.Login.Bundles;
using Object = UnityEngine.Object;

namespace Assets.Views.Base.Common.Bundles
{
	public class BundleObjectItem<T> : BundleObjectItem where T : Object
	{
		private T _loadedObject;

		public BundleObjectItem(Asset info, Bundle bundle)
			: base(info, bundle)
		{
		}

		public event Action<T> OnLoaded;

		public T LoadedObject
		{
			get { return _loadedObject; }
			set
			{
				_loadedObject = value;
				// Unity's Object-to-bool conversion makes IsLoaded false for null or destroyed
				// objects, so an asset that fails the cast to T leaves the item unloaded.
				IsLoaded = value;
			}
		}

		public override bool IsLoaded { get; protected set; }

		public override bool HasSubscribers
		{
			get
			{
				return base.HasSubscribers
					|| OnLoaded != null;
			}
		}

		protected void RaiseOnLoaded()
		{
			// Scenes have no object, so they count as loaded without one; handlers are cleared
			// even when nothing fired.
			if (LoadedObject || Type == Asset.Types.Scene)
			{
				if (Type == Asset.Types.Scene)
					IsLoaded = true;

				if (OnLoaded != null)
					OnLoaded(LoadedObject);
			}

			OnLoaded = null;
		}

		public override void RaiseEvents()
		{
			base.RaiseEvents();

			RaiseOnLoaded();
		}

		public override void UnloadObject()
		{
			if (LoadedObject)
				Object.DestroyImmediate(LoadedObject, true);
		}

		public override void SetLoadedAsset(Object obj)
		{
			LoadedObject = obj as T;
		}
	}
}
