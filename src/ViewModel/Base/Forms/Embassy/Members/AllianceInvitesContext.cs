/*
 * Keeps a bindable list of the alliance's pending invitations and a flag for when there are none.
 * It listens to the membership's invitation-change event. On each refresh it builds one item
 * context per invitation and wires each item's OnChange to MarkAsDirty, so a successful decline
 * inside a row leads to this list being rebuilt.
 */
using System.Collections.ObjectModel;
using System.Linq;

using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Data;

using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;

namespace Assets.ViewModel.Base.Forms.Embassy.Members
{
	public class AllianceInvitesContext : RefreshableContext
    {
        public readonly Assets.ViewModel.Base.Common.Contextes.Core.Collection<AllianceInvitesListItemContext> Invites = new Assets.ViewModel.Base.Common.Contextes.Core.Collection<AllianceInvitesListItemContext>();

        public readonly BoolProperty IsEmptyList = new BoolProperty();

        public AllianceInvitesContext()
        {
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Alliance.Membership.IvitationsChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            ReadOnlyCollection<AllianceInvitation> invites = user.Alliance.Membership.Invitations;

            Invites.Set(invites.Select(inv=> {
                var i = new AllianceInvitesListItemContext();
                var ii=i.Set(user, inv);
                // The handler is attached anew on every refresh because each refresh creates fresh
                // item contexts.
                ii.OnChange.Subscribe(MarkAsDirty);
                return ii;
            }));

            // IsEmptyList is derived from the source invitations, not from the built items.
            IsEmptyList.Set(invites.Count == 0);
        }
    }
}
