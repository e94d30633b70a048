namespace Assets.Model.Base.Gameplay.Stats
{
	using System;
	using System.Collections.Generic;
	using Json;
	using Model.Base.Gameplay.Shop.BlackMarket.Data;

	/// <summary>
	/// Full income and spending history of gold money, kept as two separate lists.
	/// </summary>
	public class GoldMoneyJournal
	{
		// All records of gold money that user has gained
		[JsonAttribute("i")]
		public List<GoldMoneyJournalRecord> IncomeRecords;
		// All record s of gold money that user has spent
		[JsonAttribute("s")]
		public List<GoldMoneyJournalRecord> SpendingRecords;
	}

	public class GoldMoneySource
	{
		// Record type
		[JsonAttribute("t")]
		public GoldMoneySourceType Type;
		// Amount of money per source
		[JsonAttribute("s")]
		public Dictionary<long, long> CountBySourceId;
		// BlackMarket.
		[JsonAttribute("i")]
		public BlackMarketItemId? BlackMarketItemId;
	}

	public class GoldMoneyJournalRecord
	{
		// Source record
		[JsonAttribute("s")]
		public GoldMoneySource Source;
		// Time of the record
		[JsonAttribute("t")]
		public DateTime RecordTime;
		// Amount of the record
		[JsonAttribute("a")]
		public double Amount;
		// Users balance
		[JsonAttribute("b")]
		public double? Balance;
	}
}
