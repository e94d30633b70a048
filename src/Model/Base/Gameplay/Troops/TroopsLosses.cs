/*
 * Stores one batch of lost troops with the loss date and an expiration date; Clone copies both
 * dates and builds a new Troops from Losses.
 */
namespace Assets.Model.Base.Gameplay.Troops
{
	using System;
	using Json;

	public class TroopsLosses
	{
		[Json("d")]
		public DateTime LossesDate;

		[Json("e")]
		public DateTime ExpirationDate;

		[Json("l")]
		public Troops Losses;

		public TroopsLosses Clone()
		{
			var clone = new TroopsLosses();
			clone.LossesDate = this.LossesDate;
			clone.ExpirationDate = this.ExpirationDate;
			clone.Losses = new Troops(this.Losses);

			return clone;
		}
	}
}
