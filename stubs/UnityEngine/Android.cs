// Stands in for the Unity engine: the Android Java bridge. There is no Java here: calls do nothing and return defaults (a blank AndroidJavaObject where one is asked for),
// except that a static call reaches a loaded .NET class named like the Java class, where a stand-in for the native side exists (the billing helper).
using System;

namespace UnityEngine
{
    public struct jvalue { }

    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { ClassName = className; }
        internal string ClassName { get; private set; }

        internal static T Default<T>()
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject("java.lang.Object");
            if (typeof(T).IsArray) return (T)(object)Array.CreateInstance(typeof(T).GetElementType(), 0);
            return default(T);
        }

        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return Default<T>(); }
        public void CallStatic(string methodName, params object[] args) { InvokeStandIn(methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args)
        {
            var result = InvokeStandIn(methodName, args);
            return result is T ? (T)result : Default<T>();
        }

        private static readonly System.Collections.Generic.Dictionary<string, Type> StandIns = new System.Collections.Generic.Dictionary<string, Type>();

        private object InvokeStandIn(string methodName, object[] args)
        {
            Type type;
            lock (StandIns)
            {
                if (!StandIns.TryGetValue(ClassName, out type))
                    StandIns[ClassName] = type = FindStandIn(ClassName);
            }
            args = args ?? new object[0];
            var method = type == null ? null : Array.Find(type.GetMethods(), m => m.IsStatic && m.Name == methodName && m.GetParameters().Length == args.Length);
            return method == null ? null : method.Invoke(null, args);
        }

        // The stand-in may sit in an assembly the game references but has not loaded yet.
        private static Type FindStandIn(string className)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var name in assembly.GetReferencedAssemblies())
                {
                    try { System.Reflection.Assembly.Load(name); } catch (Exception) { }
                }
            }
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var type = assembly.GetType(className);
                if (type != null)
                    return type;
            }
            return null;
        }

        public T GetStatic<T>(string fieldName) { return Default<T>(); }
        public IntPtr GetRawObject() { return IntPtr.Zero; }
        public IntPtr GetRawClass() { return IntPtr.Zero; }
        /// <summary>
        /// Nothing is freed here, while Unity's Dispose releases the Java reference the object
        /// holds.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public static class AndroidJNI
    {
        public static int AttachCurrentThread() { return 0; }
        public static IntPtr GetStaticObjectField(IntPtr clazz, IntPtr fieldID) { return IntPtr.Zero; }
        public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args) { return IntPtr.Zero; }
    }

    public static class AndroidJNIHelper
    {
        public static IntPtr GetFieldID(IntPtr javaClass, string fieldName, string signature, bool isStatic) { return IntPtr.Zero; }
        public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature) { return IntPtr.Zero; }
        /// <summary>
        /// The entries stay empty here, while Unity converts each argument into its jvalue.
        /// </summary>
        public static jvalue[] CreateJNIArgArray(object[] args) { return new jvalue[args == null ? 0 : args.Length]; }
        public static T ConvertFromJNIArray<T>(IntPtr array) { return AndroidJavaObject.Default<T>(); }
    }
}
