// Stands in for the Unity engine: Time, Application, PlayerPrefs (kept in a file), Debug (to the console), Resources (plain files under src/Resources), SceneManager, Screen, Input, SystemInfo.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch _clock = Stopwatch.StartNew();
        static float _timeScale = 1;

        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get { return _timeScale; } set { _timeScale = Math.Max(0, value); } }
        public static float realtimeSinceStartup { get { return (float)_clock.Elapsed.TotalSeconds; } }

        static Time() { deltaTime = 0.02f; }

        internal static void Advance(float dt)
        {
            frameCount++;
            deltaTime = dt * _timeScale;
            time += deltaTime;
        }
    }

    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }

    public enum ThreadPriority { Low = 0 }

    public static class Application
    {
        static string _root;

        /// <summary>The folder the player's data goes to: $UNITY_DATA_ROOT, or a folder under the temp folder.</summary>
        static string Root
        {
            get
            {
                if (_root == null)
                {
                    _root = Environment.GetEnvironmentVariable("UNITY_DATA_ROOT");
                    if (string.IsNullOrEmpty(_root)) _root = Path.Combine(Path.GetTempPath(), "unity-standin");
                }
                return _root;
            }
        }

        static string Dir(string name) { var d = Path.Combine(Root, name); Directory.CreateDirectory(d); return d; }

        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsWindows()) return RuntimePlatform.WindowsPlayer;
                return OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            }
        }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return !Host.HasQuit; } }
        public static string persistentDataPath { get { return Dir("persistent"); } }
        public static string temporaryCachePath { get { return Dir("cache"); } }
        public static string dataPath { get { return Dir("data"); } }
        public static int targetFrameRate { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; }

        /// <summary>Opens nothing: the URL is logged.</summary>
        public static void OpenURL(string url) { Console.WriteLine("[Application.OpenURL] " + url); }

        /// <summary>Asks the host to quit at the end of the frame (<see cref="Host.QuitRequested"/>).</summary>
        public static void Quit() { Host.QuitRequested = true; }
    }

    /// <summary>Keeps the preferences in PlayerPrefs.json under Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> _prefs;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, object> Prefs
        {
            get
            {
                if (_prefs == null)
                {
                    _prefs = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>()
                        : new Dictionary<string, object>();
                }
                return _prefs;
            }
        }

        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { Prefs.Remove(key); }
        public static void DeleteAll() { Prefs.Clear(); }
        public static void Save() { if (_prefs != null) File.WriteAllText(FilePath, JsonConvert.SerializeObject(_prefs, Formatting.Indented)); }

        public static void SetInt(string key, int value) { Prefs[key] = (long)value; }
        public static void SetFloat(string key, float value) { Prefs[key] = (double)value; }
        public static void SetString(string key, string value) { Prefs[key] = value ?? ""; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { object v; return Prefs.TryGetValue(key, out v) && v is long ? (int)(long)v : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0); }
        public static float GetFloat(string key, float defaultValue) { object v; return Prefs.TryGetValue(key, out v) && v is double ? (float)(double)v : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { object v; return Prefs.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
    }

    public static class Debug
    {
        static string Ctx(Object context) { return ReferenceEquals(context, null) ? "" : " [" + context.name + "]"; }
        public static void Log(object message) { Console.WriteLine(message); }
        public static void Log(object message, Object context) { Console.WriteLine(message + Ctx(context)); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogWarning(object message, Object context) { Console.Error.WriteLine("Warning: " + message + Ctx(context)); }
        public static void LogWarningFormat(Object context, string format, params object[] args) { LogWarning(string.Format(format, args), context); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogError(object message, Object context) { Console.Error.WriteLine("Error: " + message + Ctx(context)); }
        public static void LogException(Exception exception, Object context) { Console.Error.WriteLine("Exception: " + exception + Ctx(context)); }
        public static void ClearDeveloperConsole() { }
    }

    public class TextAsset : Object
    {
        internal byte[] _bytes = new byte[0];
        public string text { get { return System.Text.Encoding.UTF8.GetString(_bytes); } }
        public override string ToString() { return text; }
    }

    /// <summary>
    /// Loads the plain data files under the resources folder ($UNITY_RESOURCES, else a Resources folder beside
    /// the program, else the nearest src/Resources above it): any file as a TextAsset, a ScriptableObject from a
    /// JSON file over its serialized fields. Prefabs, sprites and other engine assets are not there: those come
    /// from <see cref="Host.ResourceProvider"/> when the host sets one, else load as null.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();
        static string _root;

        public static string RootPath
        {
            get
            {
                if (_root != null) return _root;
                _root = Environment.GetEnvironmentVariable("UNITY_RESOURCES");
                if (string.IsNullOrEmpty(_root) && Directory.Exists(Path.Combine(AppContext.BaseDirectory, "Resources")))
                    _root = Path.Combine(AppContext.BaseDirectory, "Resources");
                for (var d = new DirectoryInfo(AppContext.BaseDirectory); string.IsNullOrEmpty(_root) && d != null; d = d.Parent)
                    if (Directory.Exists(Path.Combine(d.FullName, "src", "Resources"))) _root = Path.Combine(d.FullName, "src", "Resources");
                return _root ?? (_root = Path.Combine(AppContext.BaseDirectory, "Resources"));
            }
            set { _root = value; _loaded.Clear(); }
        }

        static string FindFile(string path)
        {
            var full = Path.Combine(RootPath, path.Replace('\\', '/'));
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            var name = Path.GetFileName(full);
            return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == name && !f.EndsWith(".meta"))
                .OrderBy(f => f).FirstOrDefault();
        }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            var key = path + "|" + systemTypeInstance.FullName;
            Object o;
            if (_loaded.TryGetValue(key, out o) && o) return o;
            var file = FindFile(path);
            o = file != null ? FromData(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file), systemTypeInstance) : null;
            if (!o && Host.ResourceProvider != null) o = Host.ResourceProvider(path, systemTypeInstance);
            if (o) _loaded[key] = o;
            return o;
        }

        /// <summary>A ScriptableObject from JSON over its serialized fields, or the data as a TextAsset; null for other types.</summary>
        internal static Object FromData(string name, byte[] data, Type type)
        {
            Object o;
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
                o = Host.NewScriptableObject(type, so => JsonConvert.PopulateObject(System.Text.Encoding.UTF8.GetString(data), so, SerializedFields.Settings));
            else if (type.IsAssignableFrom(typeof(TextAsset)))
                o = new TextAsset { _bytes = data };
            else
                return null;
            o.name = name;
            return o;
        }
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(RootPath, path);
            if (!Directory.Exists(dir)) { var one = Load<T>(path); return one ? new[] { one } : new T[0]; }
            return Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta"))
                .Select(f => Load<T>(Path.Combine(path, Path.GetFileNameWithoutExtension(f)))).Where(x => x).ToArray();
        }
        /// <summary>
        /// Frees nothing and keeps the load cache, so later loads of the same path still give the
        /// cached object; Unity unloads assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { _isDone = true, _progress = 1 }; }
    }

    /// <summary>Newtonsoft settings that read and write the fields Unity serializes (public or [SerializeField], not [NonSerialized]).</summary>
    static class SerializedFields
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new Resolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        class Resolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var fields = new List<MemberInfo>();
                for (var t = objectType; t != null && t != typeof(object) && !(Host.IsEngine(t) && typeof(Object).IsAssignableFrom(t)); t = t.BaseType)
                    fields.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))));
                return fields;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }
    }

    public static class Caching
    {
        /// <summary>
        /// Always false here, so nothing counts as cached; Unity checks its cache for that URL and
        /// version.
        /// </summary>
        public static bool IsVersionCached(string url, int version) { return false; }
    }

    public enum ScreenOrientation { Unknown = 0, LandscapeLeft = 3 }

    /// <summary>A screen of the size the host sets (1280x720 unless told otherwise).</summary>
    public static class Screen
    {
        public static int width = 1280, height = 720;
        public static ScreenOrientation orientation { get; set; }
    }

    public enum TouchPhase { Began = 0, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode { None = 0, Escape = 27, UpArrow = 273, DownArrow = 274, Home = 278, End = 279, Menu = 319 }

    /// <summary>No input device: no keys, no motion; the fingers on the screen are those the host gives (Host.SetTouchCount).</summary>
    public static class Input
    {
        internal static int _touchCount;
        public static int touchCount { get { return _touchCount; } }
        /// <summary>
        /// Each element is a default Touch with zero position and the Began phase; Unity gives the
        /// real state of each finger.
        /// </summary>
        public static Touch[] touches { get { return new Touch[_touchCount]; } }
        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= _touchCount) throw new ArgumentException("Index out of bounds.");
            // Any valid index gives the same default touch: zero position, zero delta, Began
            // phase.
            return new Touch();
        }
        public static Vector3 acceleration { get { return Vector3.zero; } }
        public static bool GetKeyDown(KeyCode key) { return false; }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// These are fixed numbers, not read from the machine; Unity reports the device's real
        /// memory sizes and graphics device name.
        /// </summary>
        public static int systemMemorySize { get { return 4096; } }
        public static int graphicsMemorySize { get { return 1024; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static string processorType { get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); } }
        public static string graphicsDeviceName { get { return "None"; } }
    }

    public struct LayerMask
    {
        static readonly List<string> _names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
        int _mask;
        public int value { get { return _mask; } set { _mask = value; } }
        public static implicit operator int(LayerMask m) { return m._mask; }
        public static implicit operator LayerMask(int i) { return new LayerMask { _mask = i }; }
        /// <summary>A name the stand-in does not know yet gets the next free layer.</summary>
        public static int NameToLayer(string layerName)
        {
            var i = _names.IndexOf(layerName);
            if (i >= 0 || string.IsNullOrEmpty(layerName)) return i;
            // Unity returns -1 for any name that is not defined in its layer settings; here only
            // an empty name gives -1, and so does a new name once all 32 layers are taken.
            if (_names.Count >= 32) return -1;
            _names.Add(layerName);
            return _names.Count - 1;
        }
        public static int GetMask(params string[] layerNames)
        {
            var m = 0;
            foreach (var n in layerNames) { var l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }

    public class MissingReferenceException : Exception { }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    [Flags]
    public enum HideFlags { None = 0, DontSave = 52, HideAndDontSave = 61 }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly int _index;
        readonly string _name;
        internal Scene(int index, string name) { _index = index; _name = name; }
        public int buildIndex { get { return _index; } }
        public string name { get { return _name; } }
    }

    /// <summary>Records the scene and, at the start of the next frame, does the load (see <see cref="UnityEngine.Host.SceneLoading"/>).</summary>
    public static class SceneManager
    {
        internal static Scene _active = new Scene(0, null);
        public static Scene GetActiveScene() { return _active; }
        public static void LoadScene(int sceneBuildIndex) { Host.QueueLoad(sceneBuildIndex, null, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return Host.QueueLoad(sceneBuildIndex, null, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Host.QueueLoad(-1, sceneName, mode); }
    }
}
