/*
 * Requests user notes from the game server by user ids or by social ids, and stores the returned
 * notes in AppModel.UserNotes unless created with updateNotes set to false.
 */
using System.Collections.Generic;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Users.Notes
{
	public class UserGetNotesCmd : GameCmd<UserGetNotesCmd.Input, UserGetNotesCmd.Output>
	{
		private readonly bool _updateNotes;

		public UserGetNotesCmd(IEnumerable<long> userIds, bool updateNotes = true)
		{
			_updateNotes = updateNotes;
			// A List<long> argument is used as the same instance; any other sequence is copied
			// into a new list.
			Init("GetUserNotes", new Input { UserIds = (userIds as List<long>) ?? new List<long>(userIds) });
		}


		public UserGetNotesCmd(IEnumerable<string> userSocialIds, bool updateNotes = true)
		{
			_updateNotes = updateNotes;
			Init("GetUserNotes", new Input { UserSocialIds = userSocialIds as List<string> ?? new List<string>(userSocialIds) });
		}

		protected override bool OnStarting()
		{
			var ids = Request.Dto.UserIds;
			var socialIds = Request.Dto.UserSocialIds;
			// With any ids present it returns false and leaves the response alone; when both lists
			// are null or empty it fills the response with an empty note list from cache and
			// returns true.
			if ((ids != null && ids.Count > 0)
				|| (socialIds != null && socialIds.Count > 0))
				return false;
			Response.InitFromCache(new Output { Notes = new List<UserNote>() });
			return true;
		}

		protected override void OnOk(Output result)
		{
			// Nothing is stored when the result or its note list is null, or when updateNotes was
			// false.
			if (result != null && result.Notes != null && _updateNotes)
				AppModel.UserNotes.Update(result.Notes);
		}

		public class Input
		{
			[JsonAttribute("u")]
			public List<long> UserIds;

			[JsonAttribute("s")]
			public List<string> UserSocialIds;
		}

		public class Output
		{
			[JsonAttribute("z")]
			public List<UserNote> Notes;
		}
	}
}
