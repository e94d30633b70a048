/*
 * Academy settings of an alliance, sent in settings updates and kept in alliance game data.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	public class AllianceAcademyData
	{
		[Json("e")]
		public bool AcademyEnabled;

		[Json("w")]
		public bool? AcademyWasEverEnabled;

		[Json("u")]
		public int CurrentCapacity;
	}
}
