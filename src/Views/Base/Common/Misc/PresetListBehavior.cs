using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Base.Common.Misc
{
	/// <summary>
	/// Scene object with lists of preset values set in the editor, one list per kind. The live
	/// instance of each subclass answers the static lookups of that subclass.
	/// </summary>
	public abstract class PresetListBehavior<TSelf, TKind, TValue> : MonoBehaviour where TSelf : PresetListBehavior<TSelf, TKind, TValue>
	{
		[Serializable]
		public class Preset
		{
			public TKind Type;
			public List<TValue> Values = new List<TValue>();
		}

		private static TSelf _instance;

		public List<Preset> Presets = new List<Preset>();

		/// <summary>
		/// Null when no instance is alive or the kind has no list.
		/// </summary>
		protected static List<TValue> Get(TKind type)
		{
			if (_instance == null) return null;

			foreach (var preset in _instance.Presets)
				if (EqualityComparer<TKind>.Default.Equals(preset.Type, type))
					return preset.Values;

			return null;
		}

		protected void Awake()
		{
			_instance = (TSelf) this;
		}

		protected void OnDestroy()
		{
			if (_instance == this) _instance = null;
		}
	}

	/// <summary>
	/// Sprite names for icons that are picked by index (location kinds, sector skins).
	/// </summary>
	public class GlobalSpriteNamesList : PresetListBehavior<GlobalSpriteNamesList, GlobalSpriteNamesList.IconsListType, string>
	{
		public enum IconsListType
		{
			Locations,
			SectorSkins
		}

		public static List<string> GetIconsNames(IconsListType type)
		{
			return Get(type);
		}
	}

	/// <summary>
	/// Colour presets for widgets coloured by index.
	/// </summary>
	public class GlobalColorsList : PresetListBehavior<GlobalColorsList, GlobalColorsList.ColorsListType, Color>
	{
		public enum ColorsListType
		{
			Default
		}

		public static List<Color> GetColors(ColorsListType type)
		{
			return Get(type);
		}
	}

	/// <summary>
	/// Atlas sprites with their size, picked by index (the global map's empty space tiles).
	/// </summary>
	public class GlobalSpritesList : PresetListBehavior<GlobalSpritesList, GlobalSpritesList.SpritesType, GlobalSpritesList.SpriteData>
	{
		public enum SpritesType
		{
			GlobalMapEmptiness
		}

		[Serializable]
		public class SpriteData
		{
			public string FrameName;
			public int Width;
			public int Height;
		}

		public static List<SpriteData> GetsSprites(SpritesType type)
		{
			return Get(type);
		}
	}
}
