/*
 * Resolves sprites by name. NativeSpriteHelper loads a single sprite from Resources, falling back
 * to searching every sprite at the parent folder path. NativeSpriteHolder keeps a name-to-sprite
 * dictionary seeded from the serialized Sprites, and fills it on a miss by loading the whole
 * folder of the requested path. It loads from Resources first, then, if allowed, through
 * AppView.Bundles textures. A bundle texture that is not ready is remembered in _loadingAtlases
 * under its folder's last segment, and OnLoadedSpritesAtlas completes the load when the texture
 * arrives. Lookups use only the file-name part, so same-named sprites from different folders
 * overwrite each other.
 */
using System.IO;
using System.Reflection;
using Assets.Dependencies.Logging;

namespace Assets.Views.Base.Common.Managing
{
    using System.Collections.Generic;
    using UnityEngine;

    public static class NativeSpriteHelper
    {
        /// <summary>
        /// For example, "UI/Icons/coin" first tries a direct load. If that fails, it loads all
        /// sprites under "UI/Icons" and keeps the last one named "coin", or returns null. When the
        /// direct load fails the path must contain '/', because LastIndexOf gives -1 otherwise and
        /// Substring(0, -1) throws.
        /// </summary>
        public static Sprite LoadSprite(string spritePath)
        {
            var sprite = Resources.Load<Sprite>(spritePath);
            if (sprite)
            {
                return sprite;
            }
            var pathPos = spritePath.LastIndexOf('/');
            var atlasPath = spritePath.Substring(0, pathPos);
            var spriteName = spritePath.Substring(pathPos + 1);
            var allSprites = Resources.LoadAll<Sprite>(atlasPath);
            foreach (var spriteRenedrer in allSprites)
            {
                if (spriteRenedrer.name == spriteName)
                {
                    sprite = spriteRenedrer;
                }
            }
            return sprite;
        }
    }


    public class NativeSpriteHolder : MonoBehaviour
    {
        public bool CanLoadFromBundle;
        public bool RiseLoadPriority;
        public bool AllowLoadLocalResources = true;

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();
        /// <summary>
        /// Key is the last segment of the atlas folder, matched later against the loaded texture's
        /// name. Value is the path passed to GetOrWaitTexture.
        /// </summary>
        private readonly Dictionary<string, string> _loadingAtlases = new Dictionary<string, string>();
        private readonly List<int> _hashPathLoadedAtlases = new List<int>();
        [SerializeField]
        protected Sprite[] Sprites;

        [SerializeField]
        protected string[] PreLoadedAtlases;

        /// <summary>
        /// For example, "Atlases/Shop/coin" looks up "coin". On a miss, it loads the folder
        /// "Atlases/Shop" and reads the dictionary again. A bundle texture that is still loading
        /// returns null now, and a later call finds the sprite once the callback has filled the
        /// dictionary.
        /// </summary>
        public Sprite GetSprite(string spriteName)
        {
            Sprite sprite;
            var fileName = Path.GetFileName(spriteName);
            _sprites.TryGetValue(fileName ?? spriteName, out sprite);
            if (!sprite)
            {
                var loaded = false;
                if (AllowLoadLocalResources)
                {
                    loaded = LoadLocalSpritesAtlas(spriteName);
                }
                if (!loaded && CanLoadFromBundle)
                {
                    loaded = LoadBundleSpritesAtlas(spriteName);
                }
                if (loaded)
                {
                    _sprites.TryGetValue(fileName ?? spriteName, out sprite);
                }
            }
            return sprite;
        }

        /// <summary>
        /// Atlases are tracked by string hash code, so each path that gave sprites is read at most
        /// once; a repeat request reports false.
        /// </summary>
        private bool IsAlreadyLoaded(int pathHash)
        {
            return _hashPathLoadedAtlases.Contains(pathHash);
        }

        /// <summary>
        /// With fullPath the argument is already the folder, as for PreLoadedAtlases. Otherwise the
        /// folder is the directory part of the sprite path.
        /// </summary>
        private bool LoadLocalSpritesAtlas(string spritePath, bool fullPath = false)
        {
            var atlasPath = fullPath ? spritePath : Path.GetDirectoryName(spritePath);
            return LoadSpritesAtlas(atlasPath);
        }

        /// <summary>
        /// Returns whether the texture was available immediately, not whether any sprites were
        /// found. When it is available, sprites are read with Resources.LoadAll from the folder
        /// path.
        /// </summary>
        private bool LoadBundleSpritesAtlas(string spritePath, bool fullPath = false)
        {
            if (!AppView.Bundles.CanGetBundleForTexture2D(spritePath))
            {
                Log.Error(string.Format("ModuleLoader: Bundle for object {0} does not exist", spritePath), null, gameObject);
                return false;
            }
            var atlasPath = fullPath ? spritePath : Path.GetDirectoryName(spritePath);

            var atlas = AppView.Bundles.GetOrWaitTexture(spritePath, RiseLoadPriority, OnLoadedSpritesAtlas);
            if (atlas)
            {
                LoadSpritesAtlas(atlasPath);
            }
            else if (!string.IsNullOrEmpty(atlasPath))
            {
                // For example, "Atlases/Shop" is keyed as "Shop". The callback finds this entry
                // only if the texture's name equals that segment, and only the first request per
                // segment is kept.
                atlasPath = atlasPath.Substring(atlasPath.LastIndexOf('/') + 1);
                if (!_loadingAtlases.ContainsKey(atlasPath))
                {
                    _loadingAtlases.Add(atlasPath, spritePath);
                }
            }//загрузка атласа
            return atlas;
        }

        /// <summary>
        /// Paths that yield no sprites are not recorded, so they are tried again next time. A
        /// repeat of a loaded path returns false, which lets GetSprite go on to the bundle branch.
        /// </summary>
        private bool LoadSpritesAtlas(string spritePath)
        {
            int pathHash = spritePath.GetHashCode();
            if (IsAlreadyLoaded(pathHash))
            {
                return false;
            }
            var sprites = Resources.LoadAll<Sprite>(spritePath);
            foreach (var spriteRenderer in sprites)
            {
                if (!_sprites.ContainsKey(spriteRenderer.name))
                {
                    _sprites.Add(spriteRenderer.name, spriteRenderer);
                }
                else
                {
                    _sprites[spriteRenderer.name] = spriteRenderer;
                }
            }
            if (sprites.Length > 0)
            {
                _hashPathLoadedAtlases.Add(pathHash);
            }
            return sprites.Length > 0;
        }

        private void OnLoadedSpritesAtlas(Texture atlas)
        {
            string atlasPath;
            if (_loadingAtlases.TryGetValue(atlas.name, out atlasPath))
            {
                // The stored path is passed back in, so the atlas folder is derived from it again on
                // the second call; a preloaded atlas stored its folder itself, named as the texture.
                LoadBundleSpritesAtlas(atlasPath, Path.GetFileName(atlasPath) == atlas.name);
                // Removed after handling, so OnDestroy will not unsubscribe it again.
                _loadingAtlases.Remove(atlas.name);
            }
            else
            {
                Log.Error("Loading atlases not found!");
            }
        }

        /// <summary>
        /// Sprite names in Sprites must be unique, since Dictionary.Add throws on a duplicate key.
        /// </summary>
        protected void Awake()
        {
            foreach (var spriteRenderer in Sprites)
            {
                _sprites.Add(spriteRenderer.name, spriteRenderer);
            }
            foreach (var atlasesPath in PreLoadedAtlases)
            {
                var loaded = false;
                if (AllowLoadLocalResources)
                {
                    loaded = LoadLocalSpritesAtlas(atlasesPath, fullPath:true);
                }
                if (!loaded && CanLoadFromBundle)
                {
                    LoadBundleSpritesAtlas(atlasesPath, fullPath:true);
                }
            }
        }

        /// <summary>
        /// Detaches every callback still pending, so the bundle system does not call
        /// OnLoadedSpritesAtlas on a destroyed holder.
        /// </summary>
        protected void OnDestroy()
        {
            foreach (var atlases in _loadingAtlases)
            {
                AppView.Bundles.UnsubscribeLoadingTexture(atlases.Value, OnLoadedSpritesAtlas);
            }
        }
    }
}
