/*
 * Registers a native receiver for incoming URLs and parses query strings into name/value pairs.
 */
namespace Assets.Dependencies.Helpers
{
  using System;
  using System.Collections.Specialized;
  using UnityEngine;

  /// <summary> OS-specific utils for deeplinks. </summary>
  public static class UrlProcessing
  {
    #region Android

    private const string AndroidJavaClass = "com.braredex.CustomBraredexNativeActivity";

    // There should be *empty* callback from lower level
    public static void Init(string receiverObjectName, Action<string> receiverMethod)
    {
      using (AndroidJavaClass jc = new AndroidJavaClass(AndroidJavaClass))
      {
        // Only the object name and the delegate's method name are passed to Java; the delegate
        // instance itself is not kept.
        jc.CallStatic("setUrlReceiver", receiverObjectName, receiverMethod.Method.Name);
      }
    }

    #endregion

    #region Framework

    public static NameValueCollection ParseQueryString(string s)
    {
      NameValueCollection nvc = new NameValueCollection();

      if (s.Contains("?"))
        s = s.Substring(s.IndexOf ('?') + 1);

      foreach (string xPair in s.Split('&'))
      {
        string[] xPairSplitted = xPair.Split(new[] { '=' }, 2);
        nvc.Add(xPairSplitted[0], (xPairSplitted.Length == 2 ? xPairSplitted[1] : string.Empty));
      }

      return nvc;
    }

    #endregion
  }
}
