/*
 * Chains two commands behind one notifier. SetFacebookInviterCmd looks up the inviter's user id on
 * the auth server, then SetUserInviterCmd stores it on the game server. Every path ends by calling
 * OnOk or OnError, each of which then calls OnFinished.
 */
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Network.AuthServer;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Dto;

namespace Assets.Model.Base.Gameplay.Facebook
{
	public class SetInviterCmd : WrapperCmd
	{
		private readonly FacebookCredentials _credentials;

		public SetInviterCmd(FacebookCredentials credentials)
			: base("SetInviterCmd")
		{
			_credentials = credentials;
		}

		public override void Execute()
		{
			// OnStarting fires before the first request, and every later path finishes through
			// OnOk or OnError.
			Notifier.OnStarting();
			StartAuthCmd();
		}

		private void StartAuthCmd()
		{
			new SetFacebookInviterCmd(_credentials)
				.SwitchNotifierToSyncMode()
				.IfOk(cmd =>
				{
					var setInviterCmd = (SetFacebookInviterCmd) cmd;
					long? inviterUserId = setInviterCmd.Response.Dto.InviterUserId;
					if (inviterUserId == null)
					{
						// A successful lookup with no inviter still ends as an error, with a null
						// FaultDto.
						OnError(null);
						return;
					}
					StartGameCmd(inviterUserId.Value);
				})
				.IfError(cmd => OnError(cmd.Response.FaultDto))
				.Execute();
		}

		private void StartGameCmd(long inviterUserId)
		{
			// The id is prefixed into a social id, for example 12345 becomes "um12345".
			new SetUserInviterCmd("um" + inviterUserId)
				.SwitchNotifierToSyncMode()
				.IfOk(cmd => OnOk())
				.IfError(cmd => OnError(cmd.Response.FaultDto))
				.Execute();
		}

		private void OnError(FaultDto dto)
		{
			FaultDto = dto;
			Notifier.OnError();
			Notifier.OnFinished();
		}

		private void OnOk()
		{
			Notifier.OnOk();
			Notifier.OnFinished();
		}
	}
}
