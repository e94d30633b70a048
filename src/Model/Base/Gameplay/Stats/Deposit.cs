namespace Assets.Model.Base.Gameplay.Stats
{
	using System;
	using Json;

	/// <summary>
	/// Stats record of one real-money deposit, with its gold and bonus gold amounts and the user's
	/// level at the time.
	/// </summary>
	public class Deposit
	{
		// Id of deposit from cache.
		[JsonAttribute("i")]
		public int DepositId;
		// Type of deposit.
		[JsonAttribute("t")]
		public DepositType Type;
		// Flag describing status of deposit.
		[JsonAttribute("f")]
		public DepositFlag Flag;
		// Datetime of deposit.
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
		// User's level on the moment of deposit.
		[JsonAttribute("l")]
		public int UserLevel;
		// FB payment id;
		[JsonAttribute("p")]
		public string FbPaymentId;
		// Order id.
		[JsonAttribute("o")]
		public string OrderId;
	}
}
