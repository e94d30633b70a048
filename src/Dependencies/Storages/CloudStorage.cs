/*
 * Treats a Java helper class, reached through Unity's Android bridge, as a key-value store for
 * strings, floats and ints, with key checks, deletion and an explicit Save. Each public method
 * forwards its arguments to the static Java method of the same name through one of the two private
 * CallMethod helpers. Init gives the Java side the application context taken from Unity's current
 * activity. A MonoBehaviour test script exercises two keys on start: a key that exists is logged
 * and deleted, a missing one is set, so successive runs alternate between writing and removing.
 */
using UnityEngine;

namespace Assets.Dependencies.Storages
{
    public static class CloudStorage
    {
        private const string AndroidJavaClass = "com.braredex.cloud.CloudHelper";

        /// <summary>
        /// A fresh AndroidJavaClass handle is opened for every call and disposed by the using
        /// block, so no Java reference is kept between calls.
        /// </summary>
        private static void CallMethod(string method, params object[] args)
        {
            using (AndroidJavaClass jc = new AndroidJavaClass(AndroidJavaClass))
                jc.CallStatic(method, args);
        }

        /// <summary>
        /// T must match the Java method's return type for CallStatic&lt;T&gt; to convert the
        /// result, e.g. bool for IsExist and float for GetFloat.
        /// </summary>
        private static T CallMethod<T>(string method, params object[] args)
        {
            T methodResult;

            using (AndroidJavaClass jc = new AndroidJavaClass(AndroidJavaClass))
                methodResult = jc.CallStatic<T>(method, args);

            return methodResult;
        }

        public static void Init()
        {
            // Each handle in the chain UnityPlayer, currentActivity, getApplicationContext is
            // disposed in reverse order once Initialization returns; the application context, not
            // the activity, is what reaches the Java side.
            using (AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject activityObject = activityClass.GetStatic<AndroidJavaObject>("currentActivity"))
            using (AndroidJavaObject context = activityObject.Call<AndroidJavaObject>("getApplicationContext"))
                CallMethod("Initialization", context);
        }

        public static bool IsExist(string key)
        {
            return CallMethod<bool>("IsExist", key);
        }

        public static string GetString(string key)
        {
            return CallMethod<string>("GetString", key);
        }

        public static float GetFloat(string key)
        {
            return CallMethod<float>("GetFloat", key);
        }

        public static int GetInt(string key)
        {
            return CallMethod<int>("GetInt", key);
        }

        public static void SetString(string key, string value)
        {
            CallMethod("SetString", key, value);
        }

        public static void SetFloat(string key, float value)
        {
            CallMethod("SetFloat", key, value);
        }

        public static void SetInt(string key, int value)
        {
            CallMethod("SetInt", key, value);
        }

        public static void DeleteAll()
        {
            CallMethod("DeleteAll");
        }

        public static void DeleteKey(string key)
        {
            CallMethod("DeleteKey", key);
        }

        public static void Save()
        {
            CallMethod("Save");
        }
    }

    /// <summary>
    /// Runs once on Start and toggles each test key, so the log shows either a read and a removal
    /// or a write.
    /// </summary>
    public class IosStorageTestScript : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {
            Debug.Log("Hello");

            // FLOAT_KEY and STRING_KEY are handled independently, each with the same exists, read,
            // delete or set pattern.
            if (CloudStorage.IsExist("FLOAT_KEY"))
            {
                Debug.Log("Float:" + CloudStorage.GetFloat("FLOAT_KEY"));
                CloudStorage.DeleteKey("FLOAT_KEY");
                Debug.Log("Remove float");
            }
            else
            {
                Debug.Log("Set float");
                CloudStorage.SetFloat("FLOAT_KEY", 15.123f);
            }

            if (CloudStorage.IsExist("STRING_KEY"))
            {
                Debug.Log("String:" + CloudStorage.GetString("STRING_KEY"));
                CloudStorage.DeleteKey("STRING_KEY");
                Debug.Log("Remove string");
            }
            else
            {
                Debug.Log("Set string");
                CloudStorage.SetString("STRING_KEY", "New string");
            }

            Debug.Log("End");
        }
    }
}
