/*
 * A purchasable alliance extension: its id, members limit and price in Resources.
 */
using Assets.Model.Base.Gameplay.Common;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	public class AllianceExtension
	{
		[Json("i")]
		public int Id;

		[Json("l")]
		public int MembersLimit;

		[Json("p")]
		public Resources Price;
	}
}
