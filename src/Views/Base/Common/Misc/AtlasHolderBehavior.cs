using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Base.Common.Misc
{
	/// <summary>
	/// Holds a scene's set of atlases and registers itself by its atlas type while it lives, so
	/// code without a reference to it can look a sprite up by name.
	/// </summary>
	public abstract class AtlasHolderBehavior : MonoBehaviour
	{
		public enum AtlasTypes
		{
			GlobalMap,
			Sector
		}

		private static readonly Dictionary<AtlasTypes, AtlasHolderBehavior> Holders = new Dictionary<AtlasTypes, AtlasHolderBehavior>();

		public List<UIAtlas> Atlases = new List<UIAtlas>();

		public abstract AtlasTypes AtlasesType { get; }

		/// <summary>
		/// Null when no holder of that type is alive.
		/// </summary>
		public static AtlasHolderBehavior GetHolderByType(AtlasTypes type)
		{
			AtlasHolderBehavior holder;
			return Holders.TryGetValue(type, out holder) ? holder : null;
		}

		/// <summary>
		/// The first atlas that has the sprite, or null.
		/// </summary>
		public UIAtlas GetAtlas(string spriteName)
		{
			foreach (var atlas in Atlases)
				if (atlas != null && atlas.GetSprite(spriteName) != null)
					return atlas;

			return null;
		}

		public UISpriteData GetSpriteData(string spriteName)
		{
			var atlas = GetAtlas(spriteName);
			return atlas != null ? atlas.GetSprite(spriteName) : null;
		}

		protected void Awake()
		{
			Holders[AtlasesType] = this;
		}

		protected void OnDestroy()
		{
			AtlasHolderBehavior holder;
			if (Holders.TryGetValue(AtlasesType, out holder) && holder == this)
				Holders.Remove(AtlasesType);
		}
	}
}
