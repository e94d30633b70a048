/*
 * Builds the list of pending join requests for the viewing user's alliance and refreshes it when
 * the request set changes. Refresh clears the collection and builds one item per request,
 * subscribing to each item's OnChange. It also sets an empty-list flag and shows the decline-all
 * button only to a Leader or Deputy. The decline-all handler marks the context dirty once its
 * command succeeds.
 */
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Embassy.Members
{
    public class AllianceRequestsContext : RefreshableContext
    {
        #region Constructor

        public AllianceRequestsContext() { }

        #endregion

        #region Properties

        public readonly Collection<AllianceRequestsListItemContext> Requests =
            new Collection<AllianceRequestsListItemContext>();
        public readonly BoolProperty IsEmptyList = new BoolProperty();
        public readonly BoolProperty ShowDiscardButton = new BoolProperty();

        #endregion

        #region Implementation

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Alliance.Membership.RequestsChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Clearing first means stale rows are removed even when the new list is empty.
            Requests.Set(null);
            var requestsList = user.Alliance.Membership.Requests;
            if (requestsList.Count > 0)
            {
                // The projection is lazy, so items are built and subscribed only as Requests.Set
                // enumerates the sequence.
                var reqList = requestsList.Select((req) =>
                                                  {
                                                      var item = new AllianceRequestsListItemContext().Set(user, req);
                                                      Subscriber.Enable(item.OnChange);
                                                      return item;
                                                  });
                Requests.Set(reqList);
                IsEmptyList.Set(false);
            }
            else
            {
                IsEmptyList.Set(true);
            }

            // A null rank, meaning no alliance role, gives false.
            ShowDiscardButton.Set(
                user.Alliance.UserRankId != null &&
                (user.Alliance.UserRankId == AllianceMemberRankId.Leader || user.Alliance.UserRankId == AllianceMemberRankId.Deputy));
        }

        #endregion

        #region OnDeclineAllClick

        public void OnDeclineAllClick()
        {
            var cmd = new DeclineAllAllianceRequestsCmd();
            cmd.IfOk((c) => MarkAsDirty())
               .Execute();
        }

        #endregion
    }
}
