using UnityEngine;

namespace Assets.ViewModel.Base.Common.Contextes.Core
{
	/// <summary>
	/// Sharing and opening outside apps. Without a native share sheet or app, both go to the web
	/// address.
	/// </summary>
	public static class MobileUtility
	{
		public static void Init()
		{
		}

		public static void ShareLink(string text, string url)
		{
			Application.OpenURL(url);
		}

		/// <summary>
		/// The native app address is not opened here, so the web address is.
		/// </summary>
		public static void TryOpenNativeApp(string nativeUrl, string webUrl)
		{
			Application.OpenURL(webUrl);
		}
	}
}
