/*
 * Permissions held as ints and keyed by an int rank. Update replaces the dictionary by reference
 * and raises no event, and CalcHash returns 0.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	public class AlliancePermissionData : IUpdatable<AlliancePermissionData>
	{
		[Json("p")]
		public Dictionary<int, int> PermissionByRank;

		public void Update(UserEditContext user, AlliancePermissionData other)
		{
			PermissionByRank = other.PermissionByRank;
		}

		public int CalcHash()
		{
			return 0;
		}
	}
}
