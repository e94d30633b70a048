/*
 * Holds a sprite-animation atlas: a material whose texture holds the frames, plus animations
 * parsed from JSON frame data. LoadData groups frames by the animation name in each frame key,
 * orders each animation's frames by index and replaces the stored list. Lookups by name, the name
 * list and the counts all read that list. The material setter resets cached state, and
 * PremultipliedAlpha works out from the shader name, once per material, whether premultiplied
 * alpha is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Json;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Animations.Sprites
{
    public class AnimationAtlas : MonoBehaviour
    {
        #region Fields

        [SerializeField, HideInInspector]
        Material _material;

        [SerializeField, HideInInspector]
        List<Animation> _allAnimations;

        [SerializeField, HideInInspector]
        int _totalFramesCount;

        [HideInInspector, SerializeField]
        float _pixelSize = 1;

        /// <summary>
        /// Premultiplied-alpha cache: -1 means not yet worked out, 0 means no and 1 means yes.
        /// </summary>
        int _pma = -1;

        #endregion

        #region Public Propertyes

        public Material SpriteMaterial
        {
            get { return _material; }
            // Assigning null to a set material clears every loaded value and resets the pixel size
            // to 1. Any other assignment keeps the loaded animations and only drops the cached
            // alpha flag.
            set
            {
                if (value == null && _material != null)
                {
                    _pma = -1;
                    _material = null;
                    _allAnimations = null;
                    _pixelSize = 1;
                    _totalFramesCount = 0;
                    MarkAsChanged();
                    return;
                }

                // The first material assigned is stored without marking the atlas as changed;
                // its premultiplied state is detected on demand.
                if (_material == null)
                {
                    _pma = -1;
                    _material = value;
                }
                else
                {
                    // Replacing one material with another marks the atlas changed both before and
                    // after the swap.
                    MarkAsChanged();
                    _pma = -1;
                    _material = value;
                    MarkAsChanged();
                }
            }
        }

        public bool PremultipliedAlpha
        {
            get
            {
                if (_pma == -1)
                {
                    Material mat = SpriteMaterial;
                    // Any shader whose name contains "Premultiplied" counts. A missing material or
                    // shader gives false, and the result is cached until the material changes.
                    _pma = (mat != null && mat.shader != null && mat.shader.name.Contains("Premultiplied")) ? 1 : 0;
                }
                return _pma == 1;
            }
        }

        public string BriefInfo
        {
            get {
                if (_allAnimations==null) return "No atlas loaded";
                if (_allAnimations.Count==0) return "Atlas is empty";
                return string.Format("Atlas loaded. Animations: {0}, total frames: {1}", _allAnimations.Count, _totalFramesCount);
            }
        }

        /// <summary>
        /// Returns null, not an empty sequence, when nothing is loaded. Select is lazy, so the
        /// names are read when the result is enumerated.
        /// </summary>
        public IEnumerable<string> GetAnimationNames()
        {
            if (_allAnimations == null || _allAnimations.Count == 0) return null;
            return _allAnimations.Select(anim => anim.Name);
        }

        public int AnimationsCount
        {
            get { return _allAnimations != null ? _allAnimations.Count : 0; }
        }

        public Texture Texture {
            get { return _material != null ? _material.mainTexture : null; }
        }

        public float PixelSize
        {
            get { return  _pixelSize; }
        }

        #endregion

        #region Public methods
        
        /// <summary>
        /// The name match is exact and case-sensitive, and the first animation with that name wins.
        /// A null or empty name gives null.
        /// </summary>
        public Animation GetAnimation(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)||_allAnimations==null) return null;
            return _allAnimations.FirstOrDefault(a => a.Name == layerName);
        }

        public void MarkAsChanged()
        {
        }

        #endregion

        /// <summary>
        /// Empty input, or JSON without frames, leaves the current data untouched. Otherwise the
        /// frame count and pixel scale are stored before any key is parsed.
        /// </summary>
        public void LoadData(string json)
        {
            if (string.IsNullOrEmpty(json)) return;
            var data = json.FromJsonStr<FullAtlasData>();
            if (data == null || data.Frames == null) return;
            _totalFramesCount = data.Frames.Count;
            _pixelSize = data.MetaData.Scale;

            Dictionary<string, Animation> groupedFrames = new Dictionary<string, Animation>();

            foreach (var kvp in data.Frames)
            {
                // Keys are split on '/'. With two parts they read name/index; with three or more,
                // the second and third parts are used, so "run/3" and "hero/run/3" both give
                // animation "run", frame 3. A key with fewer than two parts throws, and int.Parse
                // throws on a non-numeric index.
                var keyParts = kvp.Key.Split('/');
                if (keyParts.Length<2) throw new Exception("Wrong atlas frame naming");
                var animName = keyParts.Length==2?keyParts[0]:keyParts[1];
                var index = int.Parse(keyParts.Length == 2 ? keyParts[1] : keyParts[2]);
                Animation currentAnim;
                if (!groupedFrames.TryGetValue(animName, out currentAnim))
                {
                    currentAnim = new Animation()
                    {
                        Frames = new List<SpriteFrame>(),
                        Name = animName
                    };
                    groupedFrames[animName] = currentAnim;
                }
                // The index from the key is stored on the frame so the sort below can order it.
                kvp.Value.FrameIndex = index;
                currentAnim.Frames.Add(kvp.Value);
            }
            // The existing list is cleared and reused, so earlier animations are replaced rather
            // than merged.
            if (_allAnimations == null)
            {
                _allAnimations = new List<Animation>(groupedFrames.Count);
            }
            else
            {
                _allAnimations.Clear();
                _allAnimations.Capacity = groupedFrames.Count;
            }
            // Animations are added in dictionary enumeration order, which need not follow the
            // file. Frames within each animation are sorted by ascending index.
            foreach (var kvp in groupedFrames)
            {
                kvp.Value.Frames.Sort((a, b) => a.FrameIndex.CompareTo(b.FrameIndex));
                _allAnimations.Add(kvp.Value);
            }
        }
    }

    #region ParserClasses
    /// <summary>
    /// Root of the atlas JSON: frames keyed by their name and index path, plus the meta block.
    /// </summary>
    public class FullAtlasData
    {
        [JsonAttribute("frames")]
        public  Dictionary<string, SpriteFrame> Frames;
        [JsonAttribute("meta")]
        public AtlasMetaData MetaData;

        
    }

    /// <summary>
    /// Meta block. LoadData reads only scale from it, as the atlas pixel size.
    /// </summary>
    public class AtlasMetaData
    {
        [JsonAttribute("image")]
        public string Image;
        [JsonAttribute("size")]
        public Size Size;
        [JsonAttribute("scale")]
        public float Scale;
    }

    /// <summary>
    /// Named frame sequence; LoadData fills Frames sorted by FrameIndex.
    /// </summary>
    [Serializable]
    public class Animation
    {
        public string Name;
        public  List<SpriteFrame> Frames;
    }

    [Serializable]
    public class SpriteFrame
    {
        /// <summary>
        /// Taken from the frame key, not from the JSON body.
        /// </summary>
        [JsonSkipAttribute]
        public int FrameIndex;
        [JsonAttribute("frame")]
        public SpriteSize Frame;
        [JsonAttribute("rotated")]
        public bool Rotated;
        [JsonAttribute("trimmed")]
        public bool Trimmed;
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
        /// Transparent margin to the right of the trimmed image. With a source width of 100,
        /// trimmed x 10 and trimmed width 80, it is 100 - (10 + 80) = 10.
        /// </summary>
        [JsonSkip]
        public int PaddingRight { get { return SourceSize.Width - (PaddingLeft + SpriteSourceSize.Width); } }
        [JsonSkip]
        public int PaddingTop { get { return SpriteSourceSize.Y; } }
        /// <summary>
        /// The same calculation vertically: source height minus the trimmed top and trimmed height.
        /// </summary>
        [JsonSkip]
        public int PaddingBottom { get { return SourceSize.Height - (PaddingTop + SpriteSourceSize.Height); } }
        /// <summary>
        /// Borders are always zero for atlas frames.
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

    /// <summary>
    /// Rectangle: inherits w and h from Size and adds the x and y offsets.
    /// </summary>
    [Serializable]
    public class SpriteSize : Size
    {
        [JsonAttribute("x")]
        public int X;
        [JsonAttribute("y")]
        public int Y;
    }
    #endregion
}
