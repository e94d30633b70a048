/*
 * Drives the friends tab of the virality form, which has three sub-tabs: Facebook friends, Viber
 * friends and players who joined through the user's invitations. TabIndex picks the sub-tab.
 * Changing it marks the context dirty, and Refresh then rebuilds Friends from that sub-tab's data
 * source. Refresh also runs after Facebook or Viber log-ins and after user note changes. The
 * social tabs map social ids to known game players. The invited tab lists accepted invitations and
 * then reached-level invitations, each sorted newest first, and flags the first row of each group
 * so the list shows a header there.
 */
namespace Assets.ViewModel.Base.Forms.Virality
{
    using System.Collections.Generic;
    using System.Linq;
    using Assets.Model.Base;
    using Assets.Model.Base.Common.Localization;
    using Assets.Model.Base.Common.Settings;
    using Assets.Model.Base.Common.SocialInteraction.Facebook;
    using Assets.Model.Base.Common.SocialInteraction.Viber;
    using Assets.Model.Base.Gameplay;
    using Assets.Model.Base.Gameplay.Invitation;
    using Assets.Model.Base.Gameplay.Users.Notes;
    using Assets.ViewModel.Base.Common.Contextes;
    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.ViewModel.Base.Forms.Settings;
    using Assets.ViewModel.Base.Popups;

    public class InvitedFriendsTabContext : RefreshableContext
    {
        /// <summary>
        /// The sub-tab that TabIndex falls back to when Facebook permissions are refused or Viber
        /// is unusable.
        /// </summary>
        private const InvitedFriendsTabContext.Tab DefaultTab = InvitedFriendsTabContext.Tab.InvitedFriends;

        public readonly BoolProperty ShowDefaultActions = new BoolProperty();
        public readonly BoolProperty ShowWaitinView = new BoolProperty();
        public readonly BoolProperty CanSwitchCluster = new BoolProperty();
        public readonly BoolProperty ViberAvailable = new BoolProperty(AppViewModel.Viber.IsAvailable);
        public readonly ServerInfoContext ServerInfo = new ServerInfoContext();
        public readonly IntProperty TabIndex = new IntProperty((int)InvitedFriendsTabContext.DefaultTab);
        public readonly ContextList<InvitedFriendItemContext> Friends = new ContextList<InvitedFriendItemContext>();

        public InvitedFriendsTabContext()
        {
        }

        protected override void Initialize(UserReadContext user)
        {
            // Setting TabIndex, including the resets made inside Refresh, schedules another
            // Refresh for the newly selected sub-tab.
            this.TabIndex.OnChange += this.MarkAsDirty;
        }

        protected override void Subscribe(UserReadContext user)
        {
            this.Subscriber.Enable(AppViewModel.Facebook.LoggedInEvent);
            this.Subscriber.Enable(AppViewModel.Viber.LoggedInEvent);
            this.Subscriber.Enable(AppModel.UserNotes.NotesChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            this.ViberAvailable.Set(AppViewModel.Viber.IsAvailable);

            List<GameCluster> clusters = AppModel.Auth.GetClusters();
            // with a single cluster the server info is not filled in for the UI.
            this.CanSwitchCluster.Set(clusters != null && clusters.Count > 1);
            if ((bool)this.CanSwitchCluster)
            {
                this.ServerInfo.Set();
                this.ServerInfo.SetInvitesList();
            }

            // Default actions show while Facebook is not connected. The waiting view shows while
            // it is connected but the friend list is still null.
            this.ShowDefaultActions.Set(!AppViewModel.Facebook.IsConnected);
            this.ShowWaitinView.Set(AppViewModel.Facebook.IsConnected && AppModel.Social.Facebook.Friends == null);

            switch ((InvitedFriendsTabContext.Tab)this.TabIndex.Value)
            {
                case InvitedFriendsTabContext.Tab.FbFriends:
                    // The list is rebuilt only when the permission check returns true. The lambda
                    // handed to the check puts the tab back to the default.
                    if (AppViewModel.Facebook.CheckFBPermissions(() => this.TabIndex.Set((int)InvitedFriendsTabContext.DefaultTab)))
                    {
                        this.Friends.Set(user, AppViewModel.Facebook.IsConnected && AppModel.Social.Facebook.Friends != null ? GetFriends(AppModel.Social.Facebook.Friends.Select(note => note.SocialId), SocialInvitationNetworkId.Facebook) : Enumerable.Empty<InvitedFriendItemContext.Parameters>());
                    }

                    break;
                case InvitedFriendsTabContext.Tab.ViberFriends:
                    // CheckViber returns true when Viber cannot be used. It also shows a message
                    // and resets TabIndex, so this sub-tab gets an empty list and a later refresh
                    // shows the invited friends.
                    this.Friends.Set(user, !this.CheckViber() ? GetFriends(AppModel.Social.Viber.Notes.Get().Select(note => note.SocialId), SocialInvitationNetworkId.Viber) : Enumerable.Empty<InvitedFriendItemContext.Parameters>());

                    break;
                case InvitedFriendsTabContext.Tab.InvitedFriends:
                    this.Friends.Set(user, this.GetInvitedFriends(user));

                    break;
            }
        }

        /// <summary>
        /// Returns true when Viber is not usable, which inverts the usual meaning of a check.
        /// </summary>
        private bool CheckViber()
        {
            bool isViberNotAvailable = !AppViewModel.Viber.IsAvailable || !AppViewModel.Viber.IsConnected;
            if (isViberNotAvailable)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-viberFriends-viberNotConnected"), DialogResult.Ok, true);
                this.TabIndex.Set((int)DefaultTab);
            }

            return isViberNotAvailable;
        }

        /// <summary>
        /// Sorts newest first. Entries without a date are placed after dated ones, and entries
        /// with equal or missing dates compare as equal.
        /// </summary>
        private static int SortMethod(SocialInvitation a, SocialInvitation b)
        {
            if (a.Date.HasValue && b.Date.HasValue)
            {
                // Example: a dated the 5th and b dated the 3rd returns -1, so a is placed before
                // b.
                if (a.Date.Value > b.Date.Value)
                {
                    return -1;
                }

                if (a.Date.Value < b.Date.Value)
                {
                    return 1;
                }

                return 0;
            }

            return a.Date.HasValue ? -1 : (b.Date.HasValue ? 1 : 0);
        }

        /// <summary>
        /// A lazy sequence. Empty social ids and ids with no matching game player note are skipped,
        /// so the list shows only friends who play the game.
        /// </summary>
        private static IEnumerable<InvitedFriendItemContext.Parameters> GetFriends(IEnumerable<string> ids, SocialInvitationNetworkId networkId)
        {
            foreach (string socialId in ids)
            {
                if (string.IsNullOrEmpty(socialId))
                {
                    continue;
                }

                UserNote userNote = AppModel.UserNotes.GetBySocialId(socialId);
                if (userNote == null)
                {
                    continue;
                }

                // IsFirst stays false, so social-friend lists never show group headers or dates.
                yield return new InvitedFriendItemContext.Parameters() { Note = userNote, NetworkId = networkId };
            }
        }

        /// <summary>
        /// Lazy iterator. Example: three accepted and two reached-level invitations yield five
        /// rows, and rows 0 and 3 are marked first, which starts the two groups.
        /// </summary>
        private IEnumerable<InvitedFriendItemContext.Parameters> GetInvitedFriends(UserReadContext user)
        {
            // ToList copies the source into a new list, so sorting it does not reorder the user's
            // invitation collection.
            List<SocialInvitation> invitations = user.Invitation.AcceptedInvitations.ToList();
            invitations.Sort(SortMethod);
            for (int index = 0; index < invitations.Count; index++)
            {
                // true marks the accepted group, which gets the invited-friends title on its first
                // row.
                yield return GetNewItemContext(invitations[index], true, index == 0);
            }

            invitations = user.Invitation.ReachedLevelInvitations.ToList();
            invitations.Sort(SortMethod);
            for (int index = 0; index < invitations.Count; index++)
            {
                yield return GetNewItemContext(invitations[index], false, index == 0);
            }
        }

        /// <summary>
        /// No Note is set, so the row resolves the player from UserId.
        /// </summary>
        private static InvitedFriendItemContext.Parameters GetNewItemContext(SocialInvitation invitation, bool invitationAccepted, bool isFirst)
        {
            return new InvitedFriendItemContext.Parameters
                {
                    UserId = invitation.UserId,
                    InvitedDate = invitation.Date,
                    IsFirst = isFirst,
                    InvitationAccepted = invitationAccepted,
                    NetworkId = invitation.SocialInvitationNetworkId
                };
        }

        /// <summary>
        /// Values are stored as ints in TabIndex, so their order must match the sub-tab order in
        /// the view.
        /// </summary>
        public enum Tab
        {
            FbFriends = 0,
            ViberFriends,
            InvitedFriends
        }
    }
}
