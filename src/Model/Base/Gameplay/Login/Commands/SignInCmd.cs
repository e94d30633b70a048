/*
 * Builds and sends the SignIn2 request to the game server. The main constructor gathers social
 * data, friend ids, invitation details, known static data hashes, bundle name, device info,
 * advertising id, referrer and timezone into a SignInDto. The second constructor resends an
 * existing command's DTO to another address. A successful response gets no local handling here,
 * and a failure is logged unless the command was aborted.
 */
using System;
using System.Reflection;
using Assets.Dependencies.Helpers;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Invitation;
using Assets.Model.Base.Gameplay.Logging;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Dto;

namespace Assets.Model.Base.Gameplay.Login.Commands
{
    public class SignInCmd : GameCmd<SignInDto,SignInResultDto2>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        public SignInCmd(string socialInviterId, SocialInvitationNetworkId socialInvitationNetworkId, string[] knownStaticDataHashes)
        {
            var socialData = AppModel.Settings.SocialUser.Data;
            var signInDto = new SignInDto
                                {
                                    UserSocialData = socialData,
                                    FriendSocialIds = AppModel.Settings.SocialUser.FriendIds,
                                    KnownStaticDataHashes = knownStaticDataHashes,
                                    InvitedByUserSocialId = socialInviterId,
                                    SocialInvitationNetworkId = socialInvitationNetworkId,
                                    BundleName = AppModel.Settings.AppBundleName
                                };
            
            // Stays null when no advertising id is available, so ClientInfo is then built without
            // a hardware id.
            string hwIdString = null;

            // A non-empty id fills both values. For example, 'ab-cd' gives UrlParams 'AID=ABCD'
            // and hwIdString 'AB-CD', because Replace with null removes the dashes.
            string advertisingId = DeviceManager.RequestGoogleAdvertisingId();
            if (!string.IsNullOrEmpty(advertisingId))
            {
                signInDto.UrlParams = "AID=" + advertisingId.Replace("-", null).ToUpper();
                hwIdString = advertisingId.ToUpper();
            }         

            signInDto.ClientInfo = new ClientInfo(AppModel.Settings.Device, hwIdString);
            signInDto.NetworkConnectionDto = AppModel.Settings.SocialUser.NetworkConnectionDto;
            signInDto.ReferrerUrlParams = AppModel.Settings.InstallReferredUrl;
            // The offset of local time from UTC right now, in minutes, so daylight saving is
            // included; UTC+3 gives 180.
            signInDto.ClientTimezoneOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalMinutes;
            Log.InfoFormat("Tracking string {0}", signInDto.UrlParams ?? "null");

            Init("SignIn2", signInDto);
        }

        /// <summary>
        /// Sends another command's request DTO to a different address without reading settings or
        /// the advertising id again.
        /// </summary>
        public SignInCmd(SignInCmd cmd, string address)
        {
            Init("SignIn2", cmd.Request.Dto).SetAddress(address);
        }

        protected override bool OnStarting()
        {
            Log.InfoFormat("SignIn to {0}",Request.Url);
            return false;
        }

        protected override void OnOk(SignInResultDto2 result)
        {
            
        }
        protected override void OnError(FaultDto faultDto)
        {
            if(!ExplicitlyAborted)
                Log.WarnFormat("{0}: ERROR, FaultDto - {1}\n{2}/{3}", Request.Tag, Response.FaultDto.ToString(), GameServerConnectionStatus.ErrorsInRaw, GameServerConnectionStatus.MaxErrorsInRow);
        }
    }
}
