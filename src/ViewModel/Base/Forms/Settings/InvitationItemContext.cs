/*
 * A list item that turns one Facebook invite into a localized line naming the target server, its
 * locale and the inviting friend. The server and the friend are looked up by id in the cluster
 * list and the Facebook friends list. If the invite, either list or either match is missing, Set
 * returns and Invitation keeps its earlier text.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Common.SocialInteraction.Facebook;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using System.Linq;

namespace Assets.ViewModel.Base.Forms.Settings
{
    public class InvitationItemContext : SimpleContext, ISettableContext<FacebookInvite>
    {
        public readonly StringProperty Invitation = new StringProperty();

        public void Set(FacebookInvite invite)
        {
			var clusters = AppModel.Auth.GetClusters();
			if (invite == null || clusters == null || AppModel.Social.Facebook.Friends == null)
			{
				return;
			}

            var cluster = clusters.FirstOrDefault(c => c.Id == invite.ToCluster);
            var friendFacebook = AppModel.Social.Facebook.Friends.FirstOrDefault(f => f.Id == invite.FromFacebookId);

			if (cluster == null || friendFacebook == null)
			{
				return;
			}

            // The arguments go in the order cluster name, locale, friend name, which the localized
            // template depends on.
            Invitation.Set(Localizer.Instance.Localize("forms-settings-serverSelection-currentServerControl-invitation-details",
                                                       cluster.Details.Name, cluster.Details.Locale, friendFacebook.Name));
        }
    }
}
