/*
 * Fills the About screen with diagnostic text, all rebuilt each time the context is enabled. This
 * covers a multi-line device report from the stored device settings plus Unity's memory figures,
 * the current user id, the build version and a further info string from settings. The two handlers
 * open the privacy policy and terms pages through Application.OpenURL. TypeInfo is a plain record
 * holding a type, a count and a byte total.
 */
using System;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;

namespace Assets.ViewModel.Base.Forms.Settings
{
	public class AboutContext : SimpleContext
	{
		public readonly StringProperty DeviceInfo = new StringProperty();
		public readonly StringProperty UserId = new StringProperty();
		public readonly StringProperty Version = new StringProperty();
		public readonly StringProperty HiddenInfo = new StringProperty();

		protected override void OnEnabled()
		{
			var info = AppModel.Settings.Device;

			// Writes one "Name: value" line per field. RAM and graphics memory come from Unity's
			// SystemInfo, in megabytes.
			DeviceInfo.Set(new System.Text.StringBuilder()
				.AppendLine("Device: " + info.Device)
				.AppendLine("DeviceType: " + info.DeviceType)
				.AppendLine("DeviceLocale: " + info.DeviceLocale)
				.AppendLine("ModelAndProduct: " + info.ModelAndProduct)
				.AppendLine("OperatingSystem: " + info.OperatingSystem)
				.AppendLine("OsVersion: " + info.OsVersion)
				.AppendLine("PushNotificationsToken: " + info.PushNotificationsToken)
				.AppendLine("VendorIdentifier: " + info.VendorIdentifier)
				.AppendLine("IncrementalVersion: " + info.IncrementalVersion)
				.AppendLine("AdvertiserIdentifier: " + info.AdvertiserIdentifier)
				.AppendLine("ApiLevel: " + info.ApiLevel)
				.AppendLine("RAM: " + UnityEngine.SystemInfo.systemMemorySize)
				.AppendLine("Graphics memory: " + UnityEngine.SystemInfo.graphicsMemorySize)
				.ToString());

			UserId.Set(string.Format("UserID: {0}", AppModel.UserId));
			Version.Set(string.Format("v.{0}", Assets.Dependencies.Build.BuildSettings.BundleVersion));

            HiddenInfo.Set(AppModel.Settings.ToUserInfoString());
		}

		public void OnPrivacyPolicy()
		{
			UnityEngine.Application.OpenURL("http://company.braredex.com/privacy-policy/");
		}

		public void OnTermsAndConditions()
		{
			UnityEngine.Application.OpenURL("http://company.braredex.com/terms-of-use/");
		}

		public class TypeInfo
		{
			public Type Type;
			public long Count;
			public long TotalBytes;
		}
	}
}
