/*
 * Holds one build's settings as plain public fields with no logic: bundle and product identity,
 * version strings, define symbols, and keys or identifiers for support, advertising, analytics,
 * social, leaderboard and attribution services, several split between Android and iOS. Being
 * [Serializable] with public fields lets Unity's serializer save and show every value. Nothing
 * here validates or defaults them, so unset strings stay null and ints stay 0.
 */
using UnityEngine;
using System;

namespace Assets.Dependencies.Build
{
    [Serializable]
    public class BuildConfig
    {
        public string Name;
        public string BundleIdentifier;
        public string ProductName;
        /// <summary>
        /// BundleVersion and ClientVersion are independent strings, and nothing here keeps them in
        /// step.
        /// </summary>
        public string BundleVersion;
        public string ClientVersion;
        public string ScriptingDefineSymbols;
        /// <summary>
        /// ApplicationId and KayakoDepartmentId are the only int fields and read as 0 when unset.
        /// </summary>
        public int ApplicationId;
        public string UpdateUrlAndroid;
        public string UpdateUrlIos;
        public string AppleApplicationId;
        public string AndroidBuckupKey;
        public string AndroidPushNotificationsSenderId;
        public string AndroidPlayGamesId;
        public string AppleItunesId;
        public string CrittercismAppClientIdIos;
        public string CrittercismAppClientIdAndroid;
    
		public string KayakoApiKey;
		public string KayakoSecretKey;
		public string KayakoUrl;
		public int KayakoDepartmentId;
		public string ChartBoostAppIdAndroid;
		public string ChartBoostAppSignatureAndroid;
		public string ChartBoostAppIdIos;
		public string ChartBoostAppSignatureIos;
		public string GoogleAnalyticsCode;
		public string FacebookAppId;
		public string FacebookSendResourcesGiftId;
		public string AdWordsId;
        public string IosDownloadConversionId;
		public string HasOffersAdvertiserId;
        public string HasOffersConversionKey;
        public string AdjustIdAndroid;
        public string AdjustIdIos;
        /// <summary>
        /// Leaderboard identifiers come in matching sets of five, one set for Google Play and one
        /// for Game Center.
        /// </summary>
        public string GooglePlayBoardAttack;
        public string GooglePlayBoardDefence;
        public string GooglePlayBoardRobbery;
        public string GooglePlayBoardRaidLocation;
        public string GooglePlayBoardExperience;
        public string GameCenterBoardAttack;
        public string GameCenterBoardDefence;
        public string GameCenterBoardRobbery;
        public string GameCenterBoardRaidLocation;
        public string GameCenterBoardExperience;
        //IOS adjust trackers
        public string AdjustIosBecomeDepositor;
        public string AdjustIosCompleteTutorial;
        public string AdjustIosDay1Retention;
        public string AdjustIosDay7Retention;
        public string AdjustIosFbLogin;
        public string AdjustIosJoinOrCreateAlliance;
        public string AdjustIosReaches5Level;
        public string AdjustIosReaches10Level;

        //Android adjust trackers
        public string AdjustAndroidBecomeDepositor;
        public string AdjustAndroidCompleteTutorial;
        public string AdjustAndroidDay1Retention;
        public string AdjustAndroidDay7Retention;
        public string AdjustAndroidFbLogin;
        public string AdjustAndroidJoinOrCreateAlliance;
        public string AdjustAndroidReaches5Level;
        public string AdjustAndroidReaches10Level;

        public string WeiboAppKey;

        public string WeiboAppSecretKey;

        /// <summary>
        /// The Viber and news image settings are plain strings with no format check.
        /// </summary>
        public string ViberApiUrl;
        public string ViberAppId;
        public string NewsImagesUrl;
    }
}
