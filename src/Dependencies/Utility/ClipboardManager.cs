/*
 * Copies text to the clipboard on Android by calling a method named CopyReferalLink on Unity's
 * current activity, passing the text and an alert message, then logs the copied text.
 */
using System.Reflection;
using Assets.Dependencies.Logging;
using UnityEngine;

namespace Assets.Dependencies.Utility
{
	public static class ClipboardManager
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		
		/// <summary>
		/// Copy string to clipboard. Platform dependent.
		/// </summary>
		public static void CopyToClipboard(string text, string alertMessage)
		{
			using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			using (AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				// The Java activity class must define CopyReferalLink taking two strings; the call
				// is resolved by name at run time.
				activity.Call("CopyReferalLink", text, alertMessage);
			}
			Log.InfoFormat("Copied to clipboard: [{0}]", text);
		}
	}
}
