using System.Collections.Generic;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	/// <summary>
	/// The ids an alliance's data refers to, for fetching their notes; a missing part gives an
	/// empty list.
	/// </summary>
	public static class AllianceDataExtensions
	{
		public static List<long> GetKnownUserIds( this AllianceGameData gameData )
		{
			return AllianceWrapperReadOnly.GetKnownUserIds( gameData );
		}

		public static List<long> GetKnownAllianceIds( this KnownAllianceData knownData )
		{
			return AllianceWrapperReadOnly.GetKnownAllianceIds( knownData );
		}

		public static List<long> GetKnownTowerIds( this AllianceTowerData towerData )
		{
			return AllianceWrapperReadOnly.GetKnownTowerIds( towerData );
		}
	}
}
