namespace Assets.Model.Base.Gameplay.Stats
{
	using System;
	using Json;
	using Model.Base.Gameplay.Common;

	/// <summary>
	/// Stats record of one collected bonus, serialized with single-letter JSON keys.
	/// </summary>
	public class Bonus
	{
		// Type of the bonus.
		[JsonAttribute("i")]
		public int BonusTypeId;
		// Date when bonus has been collected by user.
		[JsonAttribute("d")]
		public DateTime Date;
		// Recived reward for bonus.
		[JsonAttribute("r")]
		public Resources Reward;
	}
}
