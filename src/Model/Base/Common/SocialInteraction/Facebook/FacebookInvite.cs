/*
 * Records an invite: the sender's Facebook id taken from a request, plus the target cluster.
 */
namespace Assets.Model.Base.Common.SocialInteraction.Facebook
{
	public class FacebookInvite
	{
		public int ToCluster;
		public long FromFacebookId;
		
		public FacebookInvite(FacebookRequest request, int clusterId)
		{
			FromFacebookId = request.From.Id;
			ToCluster = clusterId;
		}
	}
}
