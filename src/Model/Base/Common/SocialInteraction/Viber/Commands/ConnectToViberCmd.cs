/*
 * Binds the current game account to Viber through an authenticated server command and records the
 * inviter when the server reports one. The constructor turns an optional known social id into
 * reconnect data. On success, TrySendInviter sends SetUserInviterCmd only when an inviter id came
 * back, background game commands are allowed and the stored player has no inviter yet. The Error
 * part of the reply is not read here.
 */
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Invitation;
using Assets.Model.Base.Gameplay.Invitation.Commands;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Gameplay.Login.Commands;
using Json;

namespace Assets.Model.Base.Common.SocialInteraction.Viber.Commands
{
    public class ConnectToViberCmd : BaseAuthExtCmd<ConnectToViberCmd.Input, ConnectToViberCmd.Output>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ConnectToViberCmd(string knownSocialId = null, bool allowShowProfile = true)
            : base("ConnectToViber", true)
        {
            // When this yields null, ReconnectData stays null and the server gets no known user
            // id.
            var gsCredentials = GameServerCredentials.TryGetSocialIdFromString(knownSocialId);

            Init(new Input
            {
                AllowShowProfile = allowShowProfile,
                ReconnectData = gsCredentials == null
                    ? null
                    : new ViberAccountReconnectDto
                    {
                        KnownUserId = gsCredentials.Value
                    }
            });
        }

        protected override void OnOk(Input input, Output output)
        {
            TrySendInviter(output);
        }

        private static void TrySendInviter(Output output)
        {
            if (!output.InviterSocialId.HasValue)
                return;

            if (!AppModel.BackgroundGameCmdAllowed)
            {
                Log.Warn("Inviter will be sent on next SignIn, because background GameCmd not allowed");
                return;
            }

            // The user is read inside using, so it is disposed before the command is sent; an
            // inviter that is already stored is never overwritten.
            using (var player = AppModel.ReadUser())
            {
                if (player.RawGameData.CommonData.InviterSocialId != null)
                    return;
            }

            // The raw long id is converted with AuthManager.CreateSocialId and tagged as a Viber
            // invitation.
            new SetUserInviterCmd(AuthManager.CreateSocialId(output.InviterSocialId.Value), SocialInvitationNetworkId.Viber).Execute();
        }

        public class Input
        {
            [Json("p")] public bool AllowShowProfile;
            [Json("r")] public ViberAccountReconnectDto ReconnectData;
        }

        public class ViberAccountReconnectDto
        {
            [Json("k")] public long KnownUserId;
        }

        public class Output
        {
            [Json("i")] public long? InviterSocialId;
            [Json("e")] public ConnectViberAccountError Error;
        }

        public class ConnectViberAccountError
        {
            [Json("i")] public long UserId;
            [Json("e")] public bool BoundToGlobalId;
            [Json("f")] public bool BoundToFacebookId;
            [Json("c")] public int Code;
        }
    }
}
