using System.Collections.Generic;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.Dependencies.Helpers;

namespace Assets.Model.Base.Gameplay.Login
{
    /// <summary>
    /// Sign-in request with social data, friend ids, the static data hashes the client already has,
    /// and the bundle name.
    /// </summary>
    public class SignInCmd : GameCmd<SignInDto, SignInResultDto2>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public SignInCmd(UserSocialData socialData, 
                         IEnumerable<string> friendIds, 
                         string[] knownStaticDataHashes,
                         string bundleName)
        {
            SignInDto dto = new SignInDto
            {
                UserSocialData = socialData,
                FriendSocialIds = friendIds,
                KnownStaticDataHashes = knownStaticDataHashes,
                BundleName = bundleName
            };

            // Stays null when no advertising id is available, and ClientInfo then receives null.
            string advertisingId = null;

            string rawAdvertisingId = DeviceManager.RequestGoogleAdvertisingId();
            if (!string.IsNullOrEmpty(rawAdvertisingId))
            {
                // The tracking parameter drops dashes and upper-cases, e.g. "ab-cd" becomes
                // "AID=ABCD".
                dto.UrlParams = "AID=" + rawAdvertisingId.Replace("-", null).ToUpper();
                // ClientInfo keeps the dashes and is only upper-cased, e.g. "AB-CD".
                advertisingId = rawAdvertisingId.ToUpper();
            }


            dto.ClientInfo = new ClientInfo(AppModel.Settings.Device, advertisingId);
            dto.NetworkConnectionDto = AppModel.Settings.SocialUser.NetworkConnectionDto;

            // Logs "null" when no advertising id was found.
            Log.InfoFormat("Tracking string {0}", dto.UrlParams ?? "null");

            Init("SignIn2", dto);
        }

        /// <summary>
        /// Resends another command's request to a different address, using the same dto, so the
        /// advertising id is not requested again.
        /// </summary>
        public SignInCmd(SignInCmd cmd, string address)
        {
            Init("SignIn2", cmd.Request.Dto).SetAddress(address);
        }

        protected override bool OnStarting()
        {
            Log.InfoFormat("SignIn to {0}", Request.Url);
            return false;
        }

        protected override void OnOk(SignInResultDto2 result)
        {
        }

        protected override void OnError(FaultDto faultDto)
        {
            // Explicitly aborted requests log nothing.
            if (!ExplicitlyAborted)
            {
                Log.WarnFormat("{0}: ERROR, FaultDto - {1}\n{2}/{3}", Request.Tag, Response.FaultDto.ToString(),
                                                        GameServerConnectionStatus.ErrorsInRaw, GameServerConnectionStatus.MaxErrorsInRow);
            }
        }
    }
}
