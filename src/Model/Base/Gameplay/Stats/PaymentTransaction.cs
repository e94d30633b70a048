namespace Assets.Model.Base.Gameplay.Stats
{
	using System;
	using Json;

	public class PaymentTransaction
	{
		// Facebook order id, type XXXXXXXXX.xxxxx.IngotsSmall
		[JsonAttribute("i")]
		public string TransactionId;
		// Time when ItemPurchase.Initiated was called
		[JsonAttribute("d")]
		public DateTime Date;
		// True if ItemPurchase.Refunded method had been called
		[JsonAttribute("r")]
		public bool Refunded;

		/// <summary>
		/// Text before the first '.'; throws ArgumentOutOfRangeException when there is no '.'.
		/// </summary>
		public static string ParseUid(string txn)
		{
			const char SPLIT_CHAR = '.';
			return txn.Substring(0, txn.IndexOf(SPLIT_CHAR));
		}

		/// <summary>
		/// Third '.'-separated token, or null if there are fewer than three.
		/// </summary>
		public static string ParseAdditionalParam(string txn)
		{
			const char SPLIT_CHAR = '.';

			string[] tokens = txn.Split(SPLIT_CHAR);
			return tokens.Length < 3 ? null : tokens[2];
		}
	}
}
