/*
 * Builds a snapshot of device, build, settings and account data at construction time, serialized
 * with short JSON keys. The constructor reads the passed DeviceData, DeviceManager queries,
 * AppModel settings, build settings, the deep link and the auth cluster map. It then flattens the
 * logged-in accounts into UserInfo entries.
 */
using System;
using System.Collections.Generic;
using Assets.Dependencies.Helpers;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Users;

namespace Assets.Model.Base.Gameplay
{
    public class ClientInfo
    {
        [Json("i")]
        public PlatformId PlatformId;
        [Json("v")]
        public string PlatformVersion;
        [Json("n")]
        public string DeviceName;
        [Json("cn")]
        public string DeviceCodeName;
        [Json("a")]
        public string DeviceAdvertisingId;
        [Json("l")]
        public string DeviceLocale;
        [Json("cc")]
        public int CoresCount;
        [Json("pn")]
        public string CpuName;
        [Json("gn")]
        public string GpuName;
        [Json("gm")]
        public int GpuMemory;
        [Json("dm")]
        public int DeviceMemory;
        /// <summary>
        /// Holds the local state of the animation setting as reported by AppModel.Settings.
        /// </summary>
        [Json("ab")]
        public LocalSettingState AnimationEnabled;
        [Json("hde")]
        public LocalSettingState HdEnabled;
        [Json("fps")]
        public int Fps;
        [Json("ui")]
        public List<UserInfo> UserInfos;
        [Json("c")]
        public string ClientVersion;
        [Json("r")]
        public long ClientRevision;
        [Json("wsg")]
        public int IntroSceneGroup;
        [Json("url")]
        public string InputUrl;
        [Json("nt")]
        public bool NotificationTurnedOn;
        [Json("b")]
        public string ApplicationClientName;
        [Json("x")]
        public int ScreenPixelsX;
        [Json("y")]
        public int ScreenPixelsY;
        [Json("dx")]
        public float DPIX;
        [Json("dy")]
        public float DPIY;

        public ClientInfo(DeviceData device, string advertisingId)
        {
            // Device types other than iOS and Android leave PlatformId at its default enum value.
            if (device.DeviceType == DeviceOSId.iOs)
                PlatformId = PlatformId.iOS;
            else if (device.DeviceType == DeviceOSId.Android)
                PlatformId = PlatformId.Android;
            PlatformVersion = device.OsVersion;
            DeviceName = device.Device;
            DeviceCodeName = device.DeviceCodeName;
            DeviceAdvertisingId = advertisingId;
            DeviceLocale = DeviceManager.GetLocale();
            CoresCount = DeviceManager.GetCoresCount();
            CpuName = DeviceManager.GetCpuName();
            GpuName = DeviceManager.GetGpuName();
            GpuMemory = DeviceManager.GetGpuMemory();
            DeviceMemory = DeviceManager.GetDeviceMemory();
            AnimationEnabled = AppModel.Settings.GetAnimationLocalState();
            HdEnabled = AppModel.Settings.GetHdModeLocalState();
            Fps = AppModel.Settings.AverageFps;
            ClientVersion = Dependencies.Build.BuildSettings.BundleVersion;
            // Falls back to revision 0 when no current revision is available.
            ClientRevision = (Assets.Model.Base.Common.SvnRev.Current == null ? 0 : Assets.Model.Base.Common.SvnRev.Current.Revision);
            ApplicationClientName = Dependencies.Build.BuildSettings.BundleIdentifier;
            IntroSceneGroup = AppModel.Settings.IntroGroup;
            // The ?? operator short-circuits, so GetAndRemoveInputUrl runs, and takes the stored
            // URL, only when the deep link holds no raw data.
            InputUrl = AppModel.DeepLink.RawData ?? DeviceManager.GetAndRemoveInputUrl();
            // True only when a push token exists and the device reports notifications turned on.
            // The device is not queried when the token is null or empty.
            NotificationTurnedOn = !String.IsNullOrEmpty(AppModel.Settings.Device.PushNotificationsToken) && DeviceManager.NotificationTurnedOn();
            ScreenPixelsX = DeviceManager.GetScreenHeight();
            ScreenPixelsY = DeviceManager.GetScreenWidth();
            DPIX = DeviceManager.GetXDPI();
            DPIY = DeviceManager.GetYDPI();
            UserInfos = new List<UserInfo>();
            // Flattens the cluster-to-ids map into one entry per pair. For example, cluster 1 with
            // ids a and b plus cluster 2 with id c gives three entries, and a cluster with an
            // empty id list adds none.
            var clusterToUserSocialIdDic = AppModel.Auth.GetUserIdsByClusters();
            foreach (var clusterUsers in clusterToUserSocialIdDic)
            {
                var clusterId = clusterUsers.Key;
                foreach (var userSocialId in clusterUsers.Value)
                {
                    UserInfos.Add(new UserInfo
                    {
                        ClusterId = clusterId,
                        UserSocialId = userSocialId
                    });
                }
            }
        }

        /// <summary>
        /// Pairs one social account id with the cluster it belongs to.
        /// </summary>
        public class UserInfo
        {
            [Json("c")]
            public int ClusterId;
            [Json("u")]
            public string UserSocialId;
        }
    }
}
