/*
 * Unity component that holds a sprite material and the frame animations parsed from a JSON atlas
 * description. LoadData fills the frame count, pixel size and animation list from the "frames" and
 * "meta" sections. The getters serve names, counts and animations by name. Clearing SpriteMaterial
 * resets that data. _pma caches whether the material's shader name marks premultiplied alpha, and
 * every material change resets the cache.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using System.Collections.Generic;
using UnityEngine;
using Json;
using IEnumerable = System.Collections.IEnumerable;

namespace Assets.Views.Base.Common.Animations
{
	public class AnimationAtlas : MonoBehaviour
	{
		/// <summary>
		/// These four fields are serialized but hidden in the inspector, so they persist only
		/// through LoadData and the SpriteMaterial setter.
		/// </summary>
		[HideInInspector][SerializeField] private float _pixelSize = 1.0f;
		[HideInInspector][SerializeField] Material _material;
		[SerializeField][HideInInspector] private List<Animation> _allAnimations;
		[SerializeField][HideInInspector] private int _totalFramesCount;

		public Material SpriteMaterial
		{
			get { return _material; }
			// Clearing the material resets all loaded atlas data. Setting a first or a new material
			// makes the next read of PremultipliedAlpha check the shader.
			set
			{
				if (value == null && _material != null)
				{
					_pma = -1;
					_material = null;
					_allAnimations = null;
					_pixelSize = 1.0f;
					_totalFramesCount = 0;
					MarkAsChanged();
				}
				else if(_material == null)
				{
					_pma = -1;
					_material = value;
				}
				else
				{
					MarkAsChanged();
					_pma = -1;
					_material = value;
					MarkAsChanged();
				}
			}
		}

		/// <summary>
		/// Cache for PremultipliedAlpha: -1 means not yet checked, 1 means yes, 0 means no.
		/// </summary>
		private int _pma = -1;
		public bool PremultipliedAlpha
		{
			get
			{
				if (_pma == -1)
				{
					var mat = SpriteMaterial;
					// A null material or shader counts as not premultiplied; the check is only a
					// substring match on the shader name.
					_pma = mat != null && mat.shader != null && mat.shader.name.Contains("Premultiplied")? 1 : 0;
				}
				return _pma == 1;
			}
		}

		public string BriefInfo
		{
			get
			{
				if(_allAnimations == null)
					return "No atlas loaded";

				if(_allAnimations.Count == 0)
					return "Atlas is empty";

				return string.Format("Atlas loaded. Animations: {0}, total frames: {1}", _allAnimations.Count, _totalFramesCount);
			}
		}

		[CanBeNull]
		public IEnumerable<string> GetAnimationNames()
		{
			// Returns null rather than an empty sequence when nothing is loaded. The result is
			// lazy and reads the list when enumerated.
			if (_allAnimations == null || _allAnimations.Count == 0)
				return null;
			return _allAnimations.Select(anim => anim.Name);
		}

		public int AnimationsCount { get { return _allAnimations == null ? 0 : _allAnimations.Count; } }

		[CanBeNull]
		public Texture Texture
		{
			get { return _material != null ? _material.mainTexture : null; }
		}
	
		public float PixelSize
		{
			get { return _pixelSize;}
		}

		[CanBeNull]
		public Animation GetAnimation(string layerName)
		{
			if(string.IsNullOrEmpty(layerName) || _allAnimations == null)
				return null;

			// Linear search that returns the first animation with that exact name.
			return _allAnimations.FirstOrDefault(a => a.Name == layerName);
		}

		public void MarkAsChanged()
		{
		}

		public void LoadData(string json)
		{
			if (string.IsNullOrEmpty(json)) 
				return;

			var fullAtlasData = JsonMain.FromJsonStr<FullAtlasData>(json);

			// Empty or frameless JSON returns early and leaves the earlier data as it was.
			if (fullAtlasData == null || fullAtlasData.Frames == null)
				return;

			_totalFramesCount = fullAtlasData.Frames.Count;
			_pixelSize = fullAtlasData.MetaData.Scale;

			var animationsDict = new Dictionary<string, Animation>();

			foreach (var frameEntry in fullAtlasData.Frames)
			{
				// A key such as "walk/3" gives animation "walk", frame 3. "hero/walk/3" drops the
				// first segment and gives the same result. With four or more segments, the
				// segments after the third are ignored. A non-numeric index makes int.Parse throw.
				var parts = frameEntry.Key.Split('/');
				
				if(parts.Length < 2)
					throw new Exception("Wrong atlas frame naming");

				var animationName = parts.Length == 2? parts[0] : parts[1];
				var frameIndex = int.Parse(parts.Length == 2? parts[1] : parts[2]);

				Animation animation;
				if(!animationsDict.TryGetValue(animationName, out animation))
				{
					animation = new Animation { Frames = new List<SpriteFrame>(), Name = animationName };
					animationsDict[animationName] = animation;
				}

				frameEntry.Value.FrameIndex = frameIndex;
				animation.Frames.Add(frameEntry.Value);
			}

			// The serialized list is reused and cleared, so earlier animations are replaced, not
			// merged.
			if (_allAnimations == null)
				_allAnimations = new List<Animation>(animationsDict.Count);
			else
			{
				_allAnimations.Clear();
				_allAnimations.Capacity = animationsDict.Count;
			}

			// Dictionary enumeration order is unspecified, so the animation order is not
			// guaranteed. Only the frames within each animation are sorted, by index.
			foreach (var animationEntry in animationsDict)
			{
				animationEntry.Value.Frames.Sort((a, b) => a.FrameIndex.CompareTo(b.FrameIndex));
				_allAnimations.Add(animationEntry.Value);
			}
		}
	}

	public class FullAtlasData
	{
		[JsonAttribute("frames")]
		public Dictionary<string, SpriteFrame> Frames;

		[JsonAttribute("meta")]
		public AtlasMetaData MetaData;
	}

	public class AtlasMetaData
	{
		[JsonAttribute("image")]
		public string Image;

		[JsonAttribute("size")]
		public Size Size;

		[JsonAttribute("scale")]
		public float Scale;
	}

	[Serializable]
	public class Animation
	{
		public string Name;
		public List<SpriteFrame> Frames;
	}

	[Serializable]
	public class SpriteFrame
	{
		/// <summary>
		/// Not read from JSON; LoadData sets it from the frame key.
		/// </summary>
		[JsonSkip]
		public int FrameIndex;

		[JsonAttribute("frame")]
		public SpriteSize Frame;

		[JsonAttribute("rotated")]
		public bool Rotated; // true if the sprite is rotated in the atlas

		[JsonAttribute("trimmed")]
		public bool Trimmed; // true if the sprite was trimmed in the atlas

		[JsonAttribute("spriteSourceSize")]
		public SpriteSize SpriteSourceSize;

		[JsonAttribute("sourceSize")]
		public Size SourceSize;

		[JsonSkip]
		public int X { get { return Frame.X; } }

		[JsonSkip]
		public int Y { get { return Frame.Y; } }

		[JsonSkip]
		public int Width { get { return Frame.Width; } }

		[JsonSkip]
		public int Height { get { return Frame.Height; } }

		[JsonSkip]
		public int PaddingLeft { get { return SpriteSourceSize.X; } }

		/// <summary>
		/// With a source width of 100 and a trimmed rect at x 10, width 70, the left padding is 10
		/// and the right padding is 100 - (10 + 70) = 20.
		/// </summary>
		[JsonSkip]
		public int PaddingRight { get { return SourceSize.Width - (PaddingLeft + SpriteSourceSize.Width); } }

		[JsonSkip]
		public int PaddingTop { get { return SpriteSourceSize.Y; } }

		[JsonSkip]
		public int PaddingBottom { get { return SourceSize.Height - (PaddingTop + SpriteSourceSize.Height); } }

		/// <summary>
		/// The borders are fixed at zero; no value is read for them.
		/// </summary>
		[JsonSkip]
		public int BorderLeft { get { return 0; } }

		[JsonSkip]
		public int BorderRight { get { return 0; } }

		[JsonSkip]
		public int BorderTop { get { return 0; } }

		[JsonSkip]
		public int BorderBottom { get { return 0; } }
	}

	[Serializable]
	public class Size
	{
		[JsonAttribute("w")]
		public int Width;

		[JsonAttribute("h")]
		public int Height;
	}

	[Serializable]
	public class SpriteSize : Size
	{
		[JsonAttribute("x")]
		public int X;

		[JsonAttribute("y")]
		public int Y;
	}
} 
