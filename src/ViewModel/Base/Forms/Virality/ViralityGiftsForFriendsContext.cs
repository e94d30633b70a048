/*
 * Builds the list of Facebook friends who can be sent free gifts, and sends gifts to the friends
 * the player selects. On refresh, the Facebook friends are reduced to one entry per Id and paired
 * with a user note found by SocialId. Each pair becomes a gift item, and friends with no SocialId
 * are skipped. SendGifts keeps only the selected items that have a Facebook id string and a social
 * id for the current cluster, then opens the Facebook gift request for them. The recipients
 * Facebook returns are reported to the game server, and a success is recorded in the user's
 * notifications.
 */
namespace Assets.ViewModel.Base.Forms.Virality
{
	using System.Collections.Generic;
	using System.Linq;

	using Model.Base;
	using Model.Base.Common.SocialInteraction.Facebook;
	using Model.Base.Gameplay;
	using Model.Base.Gameplay.Misc;
	using Model.Base.Gameplay.Users.Notes;
	using Model.Base.Gameplay.Stats;
	using Model.Base.Gameplay.Stats.Commands;
	using Model.Base.Network.GameServer;

	using ViewModel.Base.Common.Contextes.Core;
	using ViewModel.Base.Common.Localization;
	using ViewModel.Base.Common.Misc;

	public class ViralityGiftsForFriendsContext : ViralityGiftsBase
	{
		public readonly StringProperty Info = new StringProperty();

		public ViralityGiftsForFriendsContext()
		{
		}

		protected override void OnRefreshed(UserReadContext user)
		{
			this.Info.SetLocalizedValue("forms-viralityForm-fbGiftsInfo");
			this.Items.Set(this.GetItems(user));
			// At least one item is needed for HasItems, so a list holding a single friend counts
			// as not empty.
			this.HasItems.Set(this.Items.Count > 0);
			this.CheckSelection();
		}

		private IEnumerable<FreeFBGiftItem> GetItems(UserReadContext user)
		{

            NoteAndUser[] uniqueFriends = GetUniqueFriendsNotes(user);
            foreach (NoteAndUser friend in uniqueFriends)
			{
				FacebookNote note = friend.Note;
			    UserNote userNote = friend.User;
				// A friend whose note has no SocialId cannot be told apart on the game server, so
				// it gets no item.
				if (note == null || string.IsNullOrEmpty(note.SocialId))
				{
					continue;
				}
				yield return new FreeFBGiftItem
				{
					SocialId = note.SocialId,
					SocialIdType = "FB",
					FacebookId = note.FacebookId,
					Name = note.Name,
					PortraitUrl = note.PortraitUrl,
					FacebookSigned = note.FacebookSigned,
					ShortPortraitUrl = note.SmallPortraitUrl,
					ShortPortraitId = note.SmallPortraitId,
					Options = userNote == null ? null : new UserCardPreRenderedOptions(userNote, note.SerializeForPreRender(), note.SerializeForPreRenderPortrait())
				}.Set(note, userNote);
			}
		}

		/// <summary>
		/// The Facebook friends, each once, with the friend's sector note when there is one.
		/// </summary>
		private static NoteAndUser[] GetUniqueFriendsNotes(UserReadContext user)
		{
			// A null friends list gives an empty array. When Ids repeat, GroupBy keeps the first
			// note in list order, so a friend listed twice yields one item.
			return (AppModel.Social.Facebook.Friends ?? new List<FacebookNote>()).GroupBy(note => note.Id).Select(g => g.First())
				.Select(note => new NoteAndUser { Note = note, User = AppModel.UserNotes.GetBySocialId(note.SocialId) }).ToArray();
		}

		private class NoteAndUser
		{
			public FacebookNote Note;
			public UserNote User;
		}

		private void ExecuteSend()
		{
			// An item needs to be selected, to have a Facebook id string and to pass the
			// current-cluster check before its id is sent.
			var targetIDs = (from f in this.Items where f.Selected && f.FacebookIdStr != null && IsFromCurrentCluster(f) select f.FacebookIdStr).ToArray();
			AppModel.Social.Facebook.SendResourcesGift(targetIDs, 
                (success,result,message) => 
                    {
			                  // Nothing reaches the game server when the request failed, returned
			                  // no result or was cancelled.
			                  if(!success || result == null || result.IsCancelled)
			                       return;
					var recievedSocialId = new List<string>();
					// Recipients are Facebook ids. Each is mapped back to a note's SocialId, and
					// recipients with no note or an empty SocialId are dropped.
					foreach (long recep in result.Recipients)
					{
						var note = AppModel.Social.Facebook.Notes[recep];
						if (note != null && !string.IsNullOrEmpty(note.SocialId))
						   recievedSocialId.Add(note.SocialId);
					}
					if(recievedSocialId.Count > 0)
					{
						// The request id is formatted with the invariant culture, so the string
						// sent does not depend on the player's locale.
						var cmd = new SendFreeGiftsCmd(recievedSocialId, false, result.RequestId.ToString(System.Globalization.CultureInfo.InvariantCulture));
						cmd.IfOk(SendCmdOk).Execute();
					}      
              });
		}

		/// <summary>
		/// Runs only after the server accepted the command. It records the sent gift in the edited
		/// user's notifications.
		/// </summary>
		private static void SendCmdOk(IGameCmd cmd)
		{
			using (var user = AppModel.EditUserOrUseCurrent())
			{
				user.Notifications.FreeGiftSend();
			}
		}

		/// <summary>
		/// Returns false when no current cluster id is known. Otherwise the friend counts only if
		/// its note holds a social id keyed by that cluster.
		/// </summary>
		private bool IsFromCurrentCluster(FreeFBGiftItem item)
		{
		    var note = AppModel.Social.Facebook.Notes[item.FacebookId];
            var currClusterId = AppModel.Auth.GetCurrentClusterId();
            if (!currClusterId.HasValue)
                return false;
			return note.SocialIds.ContainsKey(currClusterId.Value);
		}

		public void SendGifts()
		{
			this.ExecuteSend();
		}
	}
}
