/*
 * Writable tower layer that hides the base's read-only members with new, so which member a caller
 * gets depends on the declared type it uses. The setters for the two permitted-member lists create
 * TowerData when it is missing. The stats setter instead does nothing when TowerData is absent.
 * The getters return the stored lists themselves rather than read-only wrappers.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Alliances.Data;

namespace Assets.Model.Base.Gameplay.Alliances
{
	public class AllianceTowerWrapper	:	AllianceTowerWrapperReadOnly
	{
		public AllianceTowerWrapper()
		{
		}

		public new List<long> MembersPermittedToReturnTowerTroops
		{
			get
			{
				return GameData.TowerData.MembersPermittedToReturnTowerTroops;
			}
			set
			{
				if( GameData.TowerData == null)
				{
					GameData.TowerData = new AllianceTowerData();
				}

				GameData.TowerData.MembersPermittedToReturnTowerTroops = value;
			}
		}

		public new List<long> MembersPermittedToReturnTowerTroopsFromSlots
		{
			get
			{
				return GameData.TowerData.MemberPermittedToReturnTroopsFromSlots;
			}
			set
			{
				if( GameData.TowerData == null)
				{
					GameData.TowerData = new AllianceTowerData();
				}

				GameData.TowerData.MemberPermittedToReturnTroopsFromSlots = value;
			}
		}

		public new Dictionary<long, Dictionary<long, AllianceUserTroopsStats>>	TowerUserTroopsStats
		{
			get
			{
				// When no tower data exists the base returns a fresh empty dictionary, so anything
				// added to it is not kept.
				return base.TowerUserTroopsStats;
			}
			set
			{
				if( GameData.TowerData == null )
				{
					// Unlike the list setters, this does not create TowerData, so the value is
					// dropped.
					return;
				}

				GameData.TowerData.TowerUserTroopsStats = value;
			}
		}
	}
}
