/*
 * Sets the player's inviter from a Facebook inviter id in two steps. First an auth command
 * resolves the id to an inviter user id. Then SetUserInviterCmd records that user, with Facebook
 * as the invitation network. Each step is switched to sync mode so its result drives the next
 * step. Every path ends in OnOk or OnError, and both call Notifier.OnFinished.
 */
using Assets.Model.Base.Gameplay.Invitation;
using Assets.Model.Base.Gameplay.Invitation.Commands;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Gameplay.Login.Commands;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Dto;
using Json;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook.Commands
{
	public class SetFacebookInviterCmd : WrapperCmd
	{
		private class Input
		{
			[JsonAttribute(("r"))]
			public string InviterId;
		}

		private class Output
		{
			[JsonAttribute(("i"))]
			public long? InviterUserId;
		}

		private class RealCmd : BaseAuthExtCmd<Input, Output>
		{
			public RealCmd(string inviterId)
				: base("SetFacebookInviterExt", true)
			{
				Init(new Input { InviterId = inviterId });
			}
		}

		private readonly string _fbInviterId;

		public SetFacebookInviterCmd(string fbInviterId)
			: base("SetInviterCmd")
		{
			_fbInviterId = fbInviterId;
		}

		public override void Execute()
		{
			Notifier.OnStarting();

			StartAuthCmd();
		}

		private void StartAuthCmd()
		{
			var cmd = new RealCmd(_fbInviterId);

			cmd
				.SwitchNotifierToSyncMode()
				.IfOk(
					c =>
					{
						var currentCmd = (RealCmd)c;

						var inviterUserId = currentCmd.Dto.InviterUserId;
						// An unresolved inviter counts as failure with a null FaultDto, so the
						// game command is never sent.
						if (inviterUserId == null)
						{
							OnError(null);
							return;
						}

						StartGameCmd(inviterUserId.Value);
					})
				.IfError(c => { OnError(c.FaultDto); })
				.Execute();
		}

		private void StartGameCmd(long inviterUserId)
		{
			var cmd = new SetUserInviterCmd(AuthManager.CreateSocialId(inviterUserId), SocialInvitationNetworkId.Facebook);

			cmd
				.SwitchNotifierToSyncMode()
				.IfOk(c => { OnOk(); })
				.IfError(c =>
				{
					{ OnError(c.Response.FaultDto); }
				})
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
