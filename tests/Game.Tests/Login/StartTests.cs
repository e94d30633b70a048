using Assets.Model.Base;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Login.Commands;
using Assets.Model.Base.Gameplay.Users.Data;
using Xunit;

namespace Game.Tests.Login
{
    /// <summary>
    /// J01: the device authenticates at the auth server and signs in at the game server it names,
    /// against the server stand-in.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void DeviceAuthenticatesAndSignsInAsThePlayer()
        {
            var server = Main.StartServer(out var port);
            try
            {
                Main.Run(() =>
                {
                    // Points authentication at the local server on its port.
                    AppModel.Settings.AuthServer = new AuthServerSettings("http://127.0.0.1:" + port + "/auth.ashx");

                    var authenticate = new AuthenticateCmd();
                    var done = false;
                    authenticate.IfFinished(c => done = true).Execute();
                    Main.Until(() => done);
                    // The message joins both faults. The leading empty string makes the
                    // concatenation a string even when both are null.
                    Assert.True(authenticate.Dto != null, "" + authenticate.FaultDto + authenticate.Response?.FaultDto);
                    Assert.NotNull(authenticate.Dto.Success);
                    // Sign-in uses the game server and credentials named by the authentication, so
                    // they are set first.
                    AppModel.Settings.GameServer.Update(authenticate.Dto);
                    var credentials = AppModel.Settings.GameServer.Credentials;
                    AppModel.Settings.SocialUser = new CommonSocialData
                    {
                        Data = new UserSocialData { SocialId = credentials.UserSocialId, Locale = credentials.Locale }
                    };

                    var signIn = new SignInCmd(null, default(Assets.Model.Base.Gameplay.Invitation.SocialInvitationNetworkId), new string[0]);
                    // The flag is reused, so it is reset before the second command.
                    done = false;
                    signIn.IfFinished(c => done = true).Execute();
                    Main.Until(() => done);
                    Assert.Equal(1001, signIn.Response.Dto.SignInResult.User.Id);
                    Assert.NotNull(signIn.Response.Dto.StaticData);
                });
            }
            finally
            {
                // Killed in finally, so a failed assertion never leaves the server running.
                server.Kill();
                server.WaitForExit();
            }
        }
    }
}
