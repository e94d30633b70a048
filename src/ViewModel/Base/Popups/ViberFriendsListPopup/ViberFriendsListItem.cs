/*
 * Represents one row of the Viber friends list. Set stores the note, shows its name and keeps a
 * success callback. OnInvite sends an invitation for the note's id through the Viber invite flow,
 * blocks the UI while the command runs, and invokes the callback on success.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Common.SocialInteraction.Viber;
using Assets.Model.Base.Common.SocialInteraction.Viber.Commands;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;

namespace Assets.ViewModel.Base.Popups.ViberFriendsListPopup
{
	public class ViberFriendsListItem : SimpleContext
	{
		private ViberNote _useNote;
		private Action _succeedInvitationCallback;
		public readonly StringProperty Name = new StringProperty();

		public ViberFriendsListItem()
		{
		}

		public void Set(ViberNote note, Action callback)
		{
			_succeedInvitationCallback = callback;
			_useNote = note;
			Name.Set(note.Name);
		}

		public void OnInvite()
		{
			// The command is built and executed inside the lambda given to TryInviteFriends, so it
			// runs only if that method invokes the lambda.
			AppViewModel.Viber.TryInviteFriends(() => new AddViberInvitation(_useNote.Id)
					.IfStarting(_ => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
					.IfFinished(_ => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked))
					.IfOk(_ =>
				{
					// The callback may be null; in that case success has no further effect.
					if (_succeedInvitationCallback != null)
						_succeedInvitationCallback();
				}).Execute());
		}
	}
}
