/*
 * Bridges to the Google AdWords conversion-tracking Android library through Unity's JNI wrappers.
 * Each public method loads one Java reporter class and gets the application context from
 * UnityPlayer's currentActivity. It then makes one static Java call with that context. The nested
 * using blocks release these local Java references when the call returns. RemarketingReporting
 * also turns an optional C# dictionary into a java.util.HashMap before calling.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Dependencies.Advertising.AdWords {
    public static class AdWordsTracking {
        public static void EnableAutomatedUsageReporter(string conversionId) {
            // The using blocks dispose in reverse order, so the context is released first, then
            // the activity, then the class handles.
            using (AndroidJavaClass adwordsAutomatedUsageReporter = new AndroidJavaClass("com.google.ads.conversiontracking.AdWordsAutomatedUsageReporter"))
            using (AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity"))
            using (AndroidJavaObject context = activity.Call<AndroidJavaObject>("getApplicationContext")) {
                adwordsAutomatedUsageReporter.CallStatic("enableAutomatedUsageReporting", context, conversionId);
            }
        }

        /// <summary>
        /// Same steps as EnableAutomatedUsageReporter with the same argument order; only the Java
        /// method name differs.
        /// </summary>
        public static void DisableAutomatedUsageReporter(string conversionId) {
            using (AndroidJavaClass adwordsAutomatedUsageReporter = new AndroidJavaClass("com.google.ads.conversiontracking.AdWordsAutomatedUsageReporter"))
            using (AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity"))
            using (AndroidJavaObject context = activity.Call<AndroidJavaObject>("getApplicationContext")) {
                adwordsAutomatedUsageReporter.CallStatic("disableAutomatedUsageReporting", context, conversionId);
            }
        }

        /// <summary>
        /// All five arguments go through unchanged. Value is passed as a string, so the caller must
        /// format any amount beforehand, and isRepeatable goes over as a Java boolean.
        /// </summary>
        public static void ConversionReporting(string conversionId, string label, string value, bool isRepeatable) {
            using (AndroidJavaClass conversionReporter = new AndroidJavaClass("com.google.ads.conversiontracking.AdWordsConversionReporter"))
            using (AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity"))
            using (AndroidJavaObject context = activity.Call<AndroidJavaObject>("getApplicationContext")) {
                conversionReporter.CallStatic("reportWithConversionId", context, conversionId, label, value, isRepeatable);
            }
        }

        public static void RemarketingReporting(string conversionId, Dictionary<string, string> reportingParams = null) {
            using (AndroidJavaClass adwordsRemarketingReporter = new AndroidJavaClass("com.google.ads.conversiontracking.AdWordsRemarketingReporter"))
            using (AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity"))
            using (AndroidJavaObject context = activity.Call<AndroidJavaObject>("getApplicationContext")) {
                // A null dictionary selects the two-argument Java overload. An empty dictionary
                // still builds and sends an empty HashMap.
                if (reportingParams == null) {
                    adwordsRemarketingReporter.CallStatic("reportWithConversionId", context, conversionId);
                } else {
                    var reportingParamsObject = DictionatyToAndroidHashMap(reportingParams);
                    adwordsRemarketingReporter.CallStatic("reportWithConversionId", context, conversionId, reportingParamsObject);
                }
            }
        }

        private static AndroidJavaObject DictionatyToAndroidHashMap(Dictionary<string, string> dictionary) {
            AndroidJavaObject hashMap = new AndroidJavaObject("java.util.HashMap");

            // put is looked up once by its JNI signature, which takes and returns Object, so the
            // String keys and values match it.
            var putMethod = AndroidJNIHelper.GetMethodID(hashMap.GetRawClass(), "put", "(Ljava/lang/Object;Ljava/lang/Object;)Ljava/lang/Object;");

            // One argument array is reused for every entry and refilled with the new key and value
            // before each put.
            object[] parameters = new object[2];
            foreach (var item in dictionary) {
                using (AndroidJavaObject k = new AndroidJavaObject("java.lang.String", item.Key))
                using (AndroidJavaObject v = new AndroidJavaObject("java.lang.String", item.Value)) {
                    parameters[0] = k;
                    parameters[1] = v;
                    // The previous value that put returns is ignored. Dictionary keys are unique,
                    // so each entry adds a separate mapping.
                    AndroidJNI.CallObjectMethod(hashMap.GetRawObject(), putMethod, AndroidJNIHelper.CreateJNIArgArray(parameters));
                }
            }

            return hashMap;
        }
    }
}
