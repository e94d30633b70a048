/*
 * A pending proposal, the known alliances and incoming requests. Update replaces all three by
 * reference and raises no event, and CalcHash returns 0.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	public class KnownAllianceData : IUpdatable<KnownAllianceData>
	{
		[Json("p")]
		public KnownAllianceProposal Proposal;

		[Json("k")]
		public List<KnownAlliance> KnownAlliances;

		[Json("r")]
		public List<KnownAllianceRequest> KnownAllianceRequests;

		public void Update(UserEditContext user, KnownAllianceData other)
		{
			Proposal = other.Proposal;
			KnownAlliances = other.KnownAlliances;
			KnownAllianceRequests = other.KnownAllianceRequests;
		}

		public int CalcHash()
		{
			return 0;
		}
	}
}
