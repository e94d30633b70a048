/*
 * A JSON-mapped troop kit record with an id, level, price, contained troops and an attacking flag.
 */
namespace Assets.Model.Base.Gameplay.Troops
{
	using Common;
	using Json;

	public class TroopsKit
	{
		[Json("i")]
		public int Id;

		[Json("l")]
		public int Level;

		[Json("p")]
		public Resources Price;

		[Json("t")]
		public Troops Troops;

		[Json("a")]
		public bool Attacking;
	}
}
