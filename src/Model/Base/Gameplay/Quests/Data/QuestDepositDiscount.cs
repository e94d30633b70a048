/*
 * Serializable description of one discounted deposit offer. It holds the offer's type and flag,
 * old and new amounts, gold and bonus gold, and its item, product and reference identifiers.
 */
using Assets.Model.Base.Gameplay.Stats;
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Data
{
	public class QuestDepositDiscount
	{
		[Json.Json("t")]
		public DepositType Type;

		[Json.Json("o")]
		public double AmountOld;

		[Json.Json("n")]
		public double AmountNew;

		[Json.Json("g")]
		public long GoldMoney;

		[Json.Json("b")]
		public long GoldMoneyBonus;

		[Json.Json("u")]
		public string ItemId;

		[Json.Json("i")]
		public string ProductId;

		[Json.Json("r")]
		public string ReferenceName;

		[Json.Json("d")]
		public DepositFlag? DepositFlag;
	}
}
