/*
 * Gives derived user-lookup commands a shared way to load notes for a set of users. If any of
 * those notes name alliances whose notes are not already loaded, it then loads those alliance
 * notes too. The derived command must implement OnOk and OnError, and exactly one of them is
 * called once the chain ends.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Dto;

namespace Assets.Model.Base.Common.SocialInteraction
{
	public abstract class BaseGetUsersCmd : WrapperCmd
	{
		protected BaseGetUsersCmd(string commandName) : base(commandName)
		{
		}

		protected abstract void OnOk();
		protected abstract void OnError(FaultDto dto);

		/// <summary>
		/// Returns false when no request was started: the app is inactive, the id list is empty, or
		/// there is no current cluster. The caller must then finish by itself. A true result means
		/// OnOk or OnError will be called later.
		/// </summary>
		protected bool LoadNotes(string[] userSocialIds)
		{
			if (!AppModel.IsActive)
			{
				return false;
			}
			if (userSocialIds.Length <= 0)
			{
				return false;
			}

			if (AppModel.Auth.GetCurrentClusterId() == null)
			{
				return false;
			}

			new UserGetNotesCmd(userSocialIds, true)
				.SwitchNotifierToSyncMode()
					.IfOk(cmd =>
					{
						var currentCmd = (UserGetNotesCmd)cmd;

						var loadedNotes = currentCmd.Response.Dto;

						if (loadedNotes != null)
						{
							// When alliance notes are being loaded, that request calls OnOk or
							// OnError later, so it must not be called here too.
							if (GetAllianceNotes(loadedNotes.Notes))
							{
								return;
							}
						}

						OnOk();
					})
					.IfError(c => { OnError(c.Response.FaultDto); })
					.Execute();

			return true;
		}

		/// <summary>
		/// The HashSet removes duplicate alliance ids. Ids already in AppModel.AllianceNotes are
		/// skipped. Returns false when nothing is left to load.
		/// </summary>
		private bool GetAllianceNotes(List<UserNote> loadedNotes)
		{
			var ids = new HashSet<long>();

			foreach (var note in loadedNotes)
			{
				if (note.AllianceId == null)
				{
					continue;
				}
				if (AppModel.AllianceNotes.Contains(note.AllianceId.Value))
				{
					continue;
				}
				ids.Add(note.AllianceId.Value);
			}

			if (ids.Count == 0)
			{
				return false;
			}

			new Gameplay.Alliances.Notes.AllianceGetNotesCmd(ids.ToList(), true)
				.SwitchNotifierToSyncMode()
					.IfOk(cmd => { OnOk(); })
					.IfError(cmd => { OnError(cmd.Response.FaultDto); })
					.Execute();

			return true;
		}
	}
}
