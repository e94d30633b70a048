/*
 * Read-only view of alliance tower data, bound to the alliance by InitImpl. Every member tolerates
 * missing TowerData: the stats map becomes a new empty dictionary, the pure territory value 0, and
 * the id lists null. Lists are handed out through AsReadOnly, a view over the stored list, so
 * later changes to that list show through without copying.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Alliances.Data;
using System.Collections.ObjectModel;

namespace Assets.Model.Base.Gameplay.Alliances
{
	public abstract class AllianceTowerWrapperReadOnly	:	IAllianceWrapper
	{
		protected AllianceGameData														GameData;

		protected AllianceTowerWrapperReadOnly()
		{
		}


		void IAllianceWrapper.InitImpl( Alliance alliance )
		{
			GameData = alliance.GameData.MustBeUpdatable();
		}

		/// <summary>
		/// The empty fallback is built anew on every call and never stored back.
		/// </summary>
		public Dictionary<long, Dictionary<long, AllianceUserTroopsStats>>		TowerUserTroopsStats				=>
			GameData.TowerData != null && GameData.TowerData.TowerUserTroopsStats != null ?
			GameData.TowerData.TowerUserTroopsStats :
			new Dictionary<long, Dictionary<long, AllianceUserTroopsStats>>();

		public	double															OccupiedTeritoryPure				=>
			GameData.TowerData == null ? 0 : GameData.TowerData.OccupiedTeritoryPure;

		public	ReadOnlyCollection<long>										MembersPermittedToReturnTowerTroops	=>
			GameData.TowerData != null ? GetCollection( GameData.TowerData.MembersPermittedToReturnTowerTroops ) : null;

		public	ReadOnlyCollection<long>										MembersPermittedToReturnTowerTroopsFromSlots	=>
			GameData.TowerData != null ? GetCollection( GameData.TowerData.MemberPermittedToReturnTroopsFromSlots ) : null;

		/// <summary>
		/// Only this member also checks GameData itself for null, so it works before InitImpl.
		/// </summary>
		public	ReadOnlyCollection<long>										OccupiedTowerIds					=>
			GameData != null && GameData.TowerData != null ? GetCollection( GameData.TowerData.OccupiedTowerIds ) : null;

		/// <summary>
		/// A null list stays null instead of becoming an empty collection, so callers must check.
		/// </summary>
		private ReadOnlyCollection<long>										GetCollection						( List<long> collection )
		{
			return collection != null ? collection.AsReadOnly() : null;
		}
	}
}
