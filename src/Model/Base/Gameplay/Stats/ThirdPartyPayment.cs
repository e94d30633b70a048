namespace Assets.Model.Base.Gameplay.Stats
{
	using System;
	using Json;

	/// <summary>
	/// Stats record of a deposit made through a third party; unlike Deposit it has no id, payment
	/// id or order id.
	/// </summary>
	public class ThirdPartyPayment
	{
		// Type of the deposit.
		[JsonAttribute("t")]
		public DepositType Type;
		// Flag describing status of the deposit.
		[JsonAttribute("f")]
		public ThirdPartyPaymentFlag Flag;
		// Time of the deposit (when it was actually added to the user).
		[JsonAttribute("d")]
		public DateTime Time;
		// Amount of real money spent for this deposit.
		[JsonAttribute("v")]
		public double Amount;
		// Gold played.
		[JsonAttribute("g")]
		public long AddedGoldMoney;
		// Bonus gold played.
		[JsonAttribute("b")]
		public long BonusGoldMoney;
		// User's level on the moment of the deposit.
		[JsonAttribute("l")]
		public int UserLevel;

		/// <summary>
		/// Plain field assignment with no checks, so amounts and level are stored as given.
		/// </summary>
		public ThirdPartyPayment(DepositType type, ThirdPartyPaymentFlag flag, DateTime time, double amount, long addedGoldMoney, long bonusGoldMoney, int userLevel)
		{
			this.Type = type;
			this.Flag = flag;
			this.Time = time;
			this.Amount = amount;
			this.AddedGoldMoney = addedGoldMoney;
			this.BonusGoldMoney = bonusGoldMoney;
			this.UserLevel = userLevel;
		}
	}
}
