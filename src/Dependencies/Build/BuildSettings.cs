/*
 * Exposes per-build settings as static properties: a serialized list of BuildConfig entries, an
 * index that picks the active one, and one shared AuthServers value. Every value accessor reads
 * through CurrentConfig, which takes the singleton Instance inherited from
 * ProjectConfigurationObject and then indexes _configs, so changing CurrentConfigIndex switches
 * all of them at once. Instance is loaded lazily, so the first access loads the asset. If that
 * load fails, Instance is null and every accessor here throws a NullReferenceException rather than
 * returning a default.
 */
namespace Assets.Dependencies.Build
{
   using System.Collections.Generic;
   using Assets.Dependencies.Config;
   using UnityEngine;

	public partial class BuildSettings : ProjectConfigurationObject<BuildSettings>, IProjectRuntimeConfig
	{
       /// <summary>
       /// Holds one BuildConfig per build variant; the order matters because entries are chosen by
       /// position through _currentConfigIndex.
       /// </summary>
       [SerializeField]
       private List<BuildConfig> _configs;

       /// <summary>
       /// Zero-based position of the active entry in _configs; nothing here clamps it, so it must
       /// stay between 0 and _configs.Count - 1.
       /// </summary>
       [SerializeField]
       private int _currentConfigIndex;

       /// <summary>
       /// Kept outside the per-build list, so AuthSettings returns the same value whichever config
       /// is current.
       /// </summary>
       [SerializeField]
       private AuthServers _authSettings;

		#region Static Accessors To Current BuildConfig Values

		/// <summary>
		/// Evaluated on every access, so each accessor below reads the entry selected at the moment
		/// of the call, not a cached copy.
		/// </summary>
		public static BuildConfig CurrentConfig { get { return GetCurrentConfig( Instance ); } }
       public static int CurrentConfigIndex
       {
           get { return Instance._currentConfigIndex; }
           set
           {
               // Only a real change marks the asset dirty; assigning the same index again does not
               // call MarkAsDirty.
               if ( Instance._currentConfigIndex != value )
               {
                   Instance._currentConfigIndex = value;
                   MarkAsDirty();
               }
           }
       }
       /// <summary>
       /// Reads Instance directly rather than through CurrentConfig, so it does not depend on
       /// _configs or the index being valid.
       /// </summary>
       public static AuthServers AuthSettings { get { return Instance._authSettings; } }
       public static int ApplicationId { get { return CurrentConfig.ApplicationId; } }
       public static string ScriptingDefineSymbols { get { return CurrentConfig.ScriptingDefineSymbols; } }
		public static string BundleIdentifier { get { return CurrentConfig.BundleIdentifier; } }
		public static string ProductName { get { return CurrentConfig.ProductName; } }
		public static string BundleVersion { get { return CurrentConfig.BundleVersion; } }
		public static string ClientVersion { get { return CurrentConfig.ClientVersion; } }
		/// <summary>
		/// Like this one, every accessor whose backing field name has an Android suffix reads that
		/// Android variant, whatever platform the build targets.
		/// </summary>
		public static string UpdateUrl { get { return CurrentConfig.UpdateUrlAndroid; } }
		public static string AppleApplicationId { get { return CurrentConfig.AppleApplicationId; } }
		public static string AppleItunesId { get { return CurrentConfig.AppleItunesId; } }
		public static string AndroidBuckupKey { get { return CurrentConfig.AndroidBuckupKey; } }
		public static string AndroidPlayGamesId { get { return CurrentConfig.AndroidPlayGamesId; } }
		public static string AndroidPushNotificationsSenderId { get { return CurrentConfig.AndroidPushNotificationsSenderId; } }
		public static string CrittercismAppClientId { get { return CurrentConfig.CrittercismAppClientIdAndroid; } }

		public static string KayakoApiKey { get { return CurrentConfig.KayakoApiKey; } }
		public static string KayakoSecretKey { get { return CurrentConfig.KayakoSecretKey; } }
		public static string KayakoUrl { get { return CurrentConfig.KayakoUrl; } }
		public static int KayakoDepartmentId { get { return CurrentConfig.KayakoDepartmentId; } }

		public static string ChartBoostAppId {	get { return CurrentConfig.ChartBoostAppIdAndroid; } }
		public static string ChartBoostAppSignature {	get { return CurrentConfig.ChartBoostAppSignatureAndroid; } }
		public static string GoogleAnalyticsCode {	get { return CurrentConfig.GoogleAnalyticsCode; } }
		public static string FacebookAppId {	get { return CurrentConfig.FacebookAppId; } }
		public static string FacebookSendResourcesGiftId {	get { return CurrentConfig.FacebookSendResourcesGiftId; } }
		public static string AdWordsId {	get { return CurrentConfig.AdWordsId; } }
		public static string IosDownloadConversionId { get { return CurrentConfig.IosDownloadConversionId; } }
		public static string HasOffersAdvertiserId { get { return CurrentConfig.HasOffersAdvertiserId; } }
		public static string HasOffersConversionKey { get { return CurrentConfig.HasOffersConversionKey; } }
		public static string AdjustId { get { return CurrentConfig.AdjustIdAndroid; } }
		public static string AdjustEventBecomeDepositor { get { return CurrentConfig.AdjustAndroidBecomeDepositor; } }
		public static string AdjustEventCompleteTutorial { get { return CurrentConfig.AdjustAndroidCompleteTutorial; } }
		public static string AdjustEventDay1Retention { get { return CurrentConfig.AdjustAndroidDay1Retention; } }
		public static string AdjustEventDay7Retention { get { return CurrentConfig.AdjustAndroidDay7Retention; } }
		public static string AdjustEventFbLogin { get { return CurrentConfig.AdjustAndroidFbLogin; } }
		public static string AdjustEventJoinOrCreateAlliance { get { return CurrentConfig.AdjustAndroidJoinOrCreateAlliance; } }
		public static string AdjustEventReaches5Level { get { return CurrentConfig.AdjustAndroidReaches5Level; } }
		public static string AdjustEventReaches10Level { get { return CurrentConfig.AdjustAndroidReaches10Level; } }

		/// <summary>
		/// Each of these five board accessors has a counterpart among the GameCenter accessors
		/// below that reads the matching field, so the two groups stay in step only if both are
		/// edited together.
		/// </summary>
		public static string GooglePlayBoardsAttack	{ get { return CurrentConfig.GooglePlayBoardAttack; } }
		public static string GooglePlayBoardsDefence { get { return CurrentConfig.GooglePlayBoardDefence; } }
		public static string GooglePlayBoardsRobbery { get { return CurrentConfig.GooglePlayBoardRobbery; } }
		public static string GooglePlayBoardsRaidLocation { get { return CurrentConfig.GooglePlayBoardRaidLocation; } }
		public static string GooglePlayBoardsExperience { get { return CurrentConfig.GooglePlayBoardExperience; } }

		public static string GameCenterBoardsAttack { get { return CurrentConfig.GameCenterBoardAttack; } }
		public static string GameCenterBoardsDefence { get { return CurrentConfig.GameCenterBoardDefence; } }
		public static string GameCenterBoardsRobbery { get { return CurrentConfig.GameCenterBoardRobbery; } }
		public static string GameCenterBoardsRaidLocation { get { return CurrentConfig.GameCenterBoardRaidLocation; } }
		public static string GameCenterBoardsExperience { get { return CurrentConfig.GameCenterBoardExperience; } }

		public static string WeiboAppKey {	get { return CurrentConfig.WeiboAppKey; } }
		public static string WeiboAppSecretKey { get { return CurrentConfig.WeiboAppSecretKey; } }

		public static string ViberApiUrl { get { return CurrentConfig.ViberApiUrl; } }
		public static string ViberAppId { get { return CurrentConfig.ViberAppId; } }

		#endregion

		/// <summary>
		/// The entry of _configs that _currentConfigIndex selects; an index outside the list
		/// throws like the other accessors.
		/// </summary>
		private static BuildConfig GetCurrentConfig( BuildSettings settings )
		{
			// The settings argument is dereferenced directly, so a null Instance throws a
			// NullReferenceException here.
			return settings._configs[settings._currentConfigIndex];
		}
	}
}
