// Stands in for the Unity engine: cameras, renderers, materials, textures, meshes, fonts, colliders, animators and particles. They keep the values set on them and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public Camera() { orthographicSize = 5; fieldOfView = 60; nearClipPlane = 0.3f; rect = new Rect(0, 0, 1, 1); cullingMask = -1; }

        public static Camera[] allCameras { get { return FindObjectsOfType<Camera>(); } }

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; }
        public float fieldOfView { get; set; }
        public float nearClipPlane { get; set; }
        public float depth { get; set; }
        public float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1; } }
        public Rect rect { get; set; }
        public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight); } }
        public int pixelWidth { get { return (int)(rect.width * (targetTexture ? targetTexture.width : Screen.width)); } }
        public int pixelHeight { get { return (int)(rect.height * (targetTexture ? targetTexture.height : Screen.height)); } }
        public int cullingMask { get; set; }
        public RenderTexture targetTexture { get; set; }
        /// <summary>
        /// Does nothing here, so the camera keeps its normal shaders; in Unity this makes the
        /// camera render with the replacement shader.
        /// </summary>
        public void SetReplacementShader(Shader shader, string replacementTag) { }

        // Orthographic-style mapping around the camera position (rotation is not applied).
        Vector2 HalfSize { get { var h = orthographic ? orthographicSize : nearClipPlane * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2); return new Vector2(h * aspect, h); } }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            var h = HalfSize; var p = transform.position;
            // For a perspective camera, Unity treats v.z as the distance from the camera and
            // widens the frustum with it; here the half size always comes from the near clip
            // plane, and v.z is only added to the camera's z.
            return new Vector3(p.x + (v.x * 2 - 1) * h.x, p.y + (v.y * 2 - 1) * h.y, p.z + v.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 s) { var r = pixelRect; return new Vector3(r.width > 0 ? (s.x - r.x) / r.width : 0, r.height > 0 ? (s.y - r.y) / r.height : 0, s.z); }
        public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here, even one that does not exist; Unity returns null when
        /// no shader has that name.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        Dictionary<string, object> _props = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader; renderQueue = source.renderQueue; name = source.name;
            _props = new Dictionary<string, object>(source._props);
        }
        internal override void OnCloned() { _props = new Dictionary<string, object>(_props); }

        public Shader shader { get; set; }
        public int renderQueue { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        T Get<T>(string n, T fallback = default(T)) { object v; return _props.TryGetValue(n, out v) && v is T ? (T)v : fallback; }
        /// <summary>Every property is taken as present: the shader is not known.</summary>
        public bool HasProperty(string n) { return true; }
        public Color GetColor(string n) { return Get(n, n == "_Color" ? Color.white : default(Color)); }
        public void SetColor(string n, Color c) { _props[n] = c; }
        public void SetFloat(string n, float v) { _props[n] = v; }
        public Vector4 GetVector(string n) { object v; return _props.TryGetValue(n, out v) ? (v is Color ? (Vector4)(Color)v : v is Vector4 ? (Vector4)v : Vector4.zero) : Vector4.zero; }
        public void SetVector(string n, Vector4 v) { _props[n] = v; }
        public Texture GetTexture(string n) { return Get<Texture>(n); }
        public void SetTexture(string n, Texture t) { _props[n] = t; }
    }

    public enum FilterMode { Bilinear = 1 }
    public enum RenderTextureFormat { ARGB32 = 0 }

    public class Texture : Object
    {
        internal int _width, _height;
        public virtual int width { get { return _width; } set { _width = value; } }
        public virtual int height { get { return _height; } set { _height = value; } }
        public FilterMode filterMode { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] _pixels;
        public Color[] GetPixels() { return _pixels != null && _pixels.Length == width * height ? (Color[])_pixels.Clone() : new Color[width * height]; }
        public void SetPixels(Color[] colors) { _pixels = (Color[])colors.Clone(); }
        public bool Resize(int width, int height) { _width = width; _height = height; _pixels = null; return true; }
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { _width = width; _height = height; this.depth = depth; this.format = format; }
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public void Release() { }
    }

    public class Sprite : Object
    {
        public Rect rect { get; set; }
        public Texture2D texture { get; set; }
        public Vector2 pivot { get; set; }
        /// <summary>
        /// The box is always centred at the origin and uses a fixed 100 pixels per unit, so the
        /// pivot is ignored; Unity offsets the bounds by the sprite's pivot and uses its
        /// pixels-per-unit setting.
        /// </summary>
        public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width / 100f, rect.height / 100f, 0)); } }
    }

    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        Vector2[] _uv = new Vector2[0];
        Color[] _colors = new Color[0];
        int[] _triangles = new int[0];
        static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

        public Vector3[] vertices { get { return Copy(_vertices); } set { _vertices = Copy(value); } }
        public Vector2[] uv { get { return Copy(_uv); } set { _uv = Copy(value); } }
        public Color[] colors { get { return Copy(_colors); } set { _colors = Copy(value); } }
        public int[] triangles { get { return Copy(_triangles); } set { _triangles = Copy(value); } }
        public int vertexCount { get { return _vertices.Length; } }
        public Bounds bounds { get; set; }
        public void Clear() { _vertices = new Vector3[0]; _uv = new Vector2[0]; _colors = new Color[0]; _triangles = new int[0]; }
        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }
        public void RecalculateNormals() { }
        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (var v in _vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public class MeshFilter : Component
    {
        Mesh _mesh;
        public Mesh sharedMesh { get { return _mesh; } set { _mesh = value; } }
        public Mesh mesh { get { return _mesh ?? (_mesh = new Mesh()); } set { _mesh = value; } }
    }

    public class Renderer : Component
    {
        Material[] _shared = new Material[0];
        bool _instanced;
        public bool enabled { get; set; }
        public Renderer() { enabled = true; }
        public Material sharedMaterial { get { return _shared.Length > 0 ? _shared[0] : null; } set { _shared = new[] { value }; _instanced = false; } }
        /// <summary>The renderer's own copy of its materials, made on first use as in Unity.</summary>
        public Material material { get { return materials.FirstOrDefault(); } set { sharedMaterial = value; _instanced = true; } }
        public Material[] materials
        {
            get
            {
                if (!_instanced) { _shared = _shared.Select(m => m ? new Material(m) : m).ToArray(); _instanced = true; }
                return (Material[])_shared.Clone();
            }
            set { _shared = value ?? new Material[0]; _instanced = true; }
        }
        public int sortingOrder { get; set; }
        /// <summary>
        /// Only the enabled flag and the object's active state count here; in Unity this is true
        /// only when some camera actually renders the renderer.
        /// </summary>
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
        /// <summary>
        /// Always gives a zero-size box at the transform position; Unity gives the world-space box
        /// around the drawn mesh or sprite.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public SpriteRenderer() { color = Color.white; }
        public Sprite sprite { get; set; }
        public Color color { get; set; }
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class TextMesh : Component
    {
        public TextMesh() { color = Color.white; }
        public string text { get; set; }
        public Color color { get; set; }
        public int fontSize { get; set; }
    }

    public struct CharacterInfo
    {
        public Rect uv;
        public bool flipped;
        public int advance { get; set; }
        public int minX { get; set; }
        public int maxX { get; set; }
        public int minY { get; set; }
        public int maxY { get; set; }
    }

    /// <summary>A font with made-up metrics: each glyph is 0.6 em wide and one em high, sitting on the baseline.</summary>
    public class Font : Object
    {
        public static event Action<Font> textureRebuilt;
        public Material material { get; set; }
        public void RequestCharactersInTexture(string characters, int size) { }
        public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size) { return GetCharacterInfo(ch, out info, size, FontStyle.Normal); }
        /// <summary>
        /// This always returns true and leaves uv empty; Unity returns false for a character that
        /// has not been put into the font texture.
        /// </summary>
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
        {
            if (size <= 0) size = 16;
            var adv = ch == '\n' ? 0 : Mathf.RoundToInt(size * 0.6f);
            info = new CharacterInfo
            {
                advance = adv, minX = 0, maxX = ch == ' ' ? 0 : adv, minY = 0, maxY = ch == ' ' ? 0 : size
            };
            return true;
        }
    }

    public class Collider : Component
    {
        public Collider() { enabled = true; }
        public bool enabled { get; set; }
        /// <summary>
        /// The box has zero size at the transform position whatever the collider's size; Unity
        /// gives the collider's world-space bounds.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; }
    }

    public class Collider2D : Behaviour { }

    public class BoxCollider2D : Collider2D { public Vector2 size { get; set; } }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public static class Graphics
    {
        /// <summary>
        /// Copies nothing, so dest keeps its contents; Unity renders source into dest through the
        /// material.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void SetRenderTarget(RenderTexture rt) { RenderTexture.active = rt; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }

    public enum FullScreenMovieControlMode { Full = 0 }
    public enum FullScreenMovieScalingMode { AspectFit = 1 }

    public static class Handheld
    {
        /// <summary>Plays nothing: the movie is logged.</summary>
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            Console.WriteLine("[Handheld.PlayFullScreenMovie] " + path);
            return true;
        }
    }

    public class Motion : Object { }

    public class AnimationClip : Motion
    {
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    public enum WrapMode { Default = 0, Loop = 2 }
    public enum QueueMode { PlayNow = 2 }

    public class AnimationState
    {
        public string name { get; set; }
        public AnimationClip clip { get; set; }
        public float time { get; set; }
        public bool enabled { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    /// <summary>The legacy Animation component with its one clip (set on it); playing marks the clip's state, nothing moves.</summary>
    public class Animation : Behaviour
    {
        AnimationState _state;
        public AnimationClip clip { get; set; }
        public AnimationState this[string name]
        {
            get
            {
                if (!clip || clip.name != name) return null;
                if (_state == null || _state.clip != clip) _state = new AnimationState { name = name, clip = clip, wrapMode = clip.wrapMode };
                return _state;
            }
        }
        public AnimationClip GetClip(string name) { return this[name] != null ? clip : null; }
        public bool Play() { return clip && Play(clip.name); }
        public bool Play(string animation)
        {
            var s = this[animation];
            if (s == null) return false;
            s.enabled = true; s.time = 0;
            return true;
        }
        public AnimationState PlayQueued(string animation, QueueMode queue) { return Play(animation) ? this[animation] : null; }
    }

    public struct AnimatorStateInfo
    {
        internal int _hash;
        internal float _time;
        public float normalizedTime { get { return _time; } }
        public int fullPathHash { get { return _hash; } }
        public bool IsName(string name) { return Animator.StringToHash(name) == _hash || _hash == Animator.StringToHash(name.Substring(name.LastIndexOf('.') + 1)); }
    }

    /// <summary>Keeps its parameters and the state last played; there is no state machine.</summary>
    public class Animator : Behaviour
    {
        Dictionary<string, object> _params = new Dictionary<string, object>();
        int _state;
        float _stateTime;
        public static int StringToHash(string name) { unchecked { var h = 17; foreach (var c in name ?? "") h = h * 31 + c; return h; } }
        T Get<T>(string n) { object v; return _params.TryGetValue(n, out v) && v is T ? (T)v : default(T); }
        public bool GetBool(string n) { return Get<bool>(n); }
        public void SetBool(string n, bool v) { _params[n] = v; }
        public int GetInteger(string n) { return Get<int>(n); }
        public void SetInteger(string n, int v) { _params[n] = v; }
        public void Play(string stateName) { Play(StringToHash(stateName), -1, 0); }
        public void Play(int stateNameHash, int layer, float normalizedTime) { _state = stateNameHash; _stateTime = normalizedTime < 0 ? 0 : normalizedTime; }
        /// <summary>
        /// Switches to the new state at once and ignores transitionDuration; Unity blends from the
        /// current state over that time.
        /// </summary>
        public void CrossFade(string stateName, float transitionDuration) { Play(stateName); }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { _hash = _state, _time = _stateTime }; }
        internal override void OnCloned() { _params = new Dictionary<string, object>(_params); }
    }

    /// <summary>Keeps its emission settings and emits nothing.</summary>
    public class ParticleSystem : Component
    {
        bool _emission = true;
        float _rate = 10;
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
        }
        public struct EmissionModule
        {
            readonly ParticleSystem _ps;
            internal EmissionModule(ParticleSystem ps) { _ps = ps; }
            public bool enabled { get { return _ps._emission; } set { _ps._emission = value; } }
            public MinMaxCurve rate { get { return new MinMaxCurve(_ps._rate); } set { _ps._rate = value.constant; } }
        }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public bool enableEmission { get { return _emission; } set { _emission = value; } }
    }
}
