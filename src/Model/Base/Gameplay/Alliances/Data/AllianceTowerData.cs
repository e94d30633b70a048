/*
 * Tower state of an alliance: occupied tower ids, tower levels, per-tower troop stats, the members
 * allowed to return troops, and territory and influence figures. Update replaces every field by
 * reference and then pushes the occupied tower list to the location notes.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	public class AllianceTowerData : IUpdatable<AllianceTowerData>
	{
		[Json("t")]
		public List<long> OccupiedTowerIds;

		[Json("s")]
		public Dictionary<long, Dictionary<long, AllianceUserTroopsStats>> TowerUserTroopsStats;

		[Json("l")]
		public Dictionary<long, int> TowerLevels;

		[Json("p")]
		public List<long> MembersPermittedToReturnTowerTroops;

		[Json("ts")]
		public List<long> MemberPermittedToReturnTroopsFromSlots;

		[Json("r")]
		public double OccupiedTeritory;

		[Json("u")]
		public double OccupiedTeritoryPure;

		[Json("f")]
		public double InfluencePoints;

		public void Update(UserEditContext user, AllianceTowerData other)
		{
			OccupiedTowerIds = other.OccupiedTowerIds;
			TowerUserTroopsStats = other.TowerUserTroopsStats;
			TowerLevels = other.TowerLevels;
			MembersPermittedToReturnTowerTroops = other.MembersPermittedToReturnTowerTroops;
			MemberPermittedToReturnTroopsFromSlots = other.MemberPermittedToReturnTroopsFromSlots;
			OccupiedTeritory = other.OccupiedTeritory;
			OccupiedTeritoryPure = other.OccupiedTeritoryPure;
			InfluencePoints = other.InfluencePoints;

			// Runs after OccupiedTowerIds is reassigned, so the location notes receive the new
			// list together with this user's alliance id.
			AppModel.LocationNotes.UpdateAllianceOwner(OccupiedTowerIds, user.Alliance.Id);
		}

		public int CalcHash()
		{
			return 0;
		}
	}
}
