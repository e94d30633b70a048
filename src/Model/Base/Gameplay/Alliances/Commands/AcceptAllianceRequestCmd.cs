using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
	/// <summary>
	/// Accepts one user's join request and moves that request into the member list.
	/// </summary>
	public class AcceptAllianceRequestCmd : AllianceCmd<long, AllianceMember>
    {
		private readonly AllianceRequest _request;

        public AcceptAllianceRequestCmd(AllianceRequest request)
        {
	        _request = request;
            Init("Alliance.AcceptRequest", request.UserId);
        }

	    protected override void OnOkPartial(AllianceMember output)
	    {
		    using (var user = AppModel.EditUser())
		    {
			    // The request is removed before the member is added, so the user is never listed
			    // as both.
			    user.Alliance.Membership.RemoveRequestReceived(_request);
			    user.Alliance.Membership.AddMember(output);
		    }
	    }
    }
}
