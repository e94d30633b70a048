/*
 * Defines the terms used to describe trophies: trophy kinds, resource boost and rating ids,
 * background shapes, and Parameters, a flat record whose meaningful fields depend on its Trophy
 * kind. Parameters can build a short debug string and clear its amount. The static arrays group
 * kinds that get index-based handling, and SetTrophyAmountZero reads one of them.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Troops;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.ViewModel.Base.Forms.Questinfo
{
	public static class Trophies
	{
		/// <summary>
		/// Resource is an alias with the same value as Resources, so the next member, Experience,
		/// is 1 and later values follow in order; inserting or reordering members shifts every
		/// value after that point.
		/// </summary>
		public enum Types
		{
			Resources,
			Resource = Resources,
			Experience,
			Troops,
			ResourceBoost,
			TimeBoost,
			SkillPoints,
			Antigen,
			Worker,
			GlobalQuestBonus,
			PvpPoints,
			Rating,
			VipActivator,
			VipPointsItem,
			VipPoints,
			ConstructionBlocks,
			Robberies,
			TroopsBoost,
			Gem,
			GemChest,
			GemRemoval,
			GemSlotKey,
			TournamentPoints,
			SectorTeleport,
			UpgradePack,
			InventoryItem,
			InventoryChest,
			InventoryKey,
			DiscardSkill,
			SectorUpgradeItem,
			TemporalWorker,
			ConsumptionReduce,
			ResetDaily,
			CancelUnitItem,
			AutoMoveTroopsBunkerItem,
			AdditionalRaidLocationsItem,
			IncreasePowerItem
		}

		public enum ResouceBoostId
		{
			UraniumBoost,
			TitaniteBoost,
			MoneyBoost,
			AllResBoostShort,
			AllResBoostLong
		}

		public enum RatingTypes
		{
			RatingPointsAttacker,
			RatingPointsDefender,
			RatingPointsRobber,
			RatingPointsRaids
		}

		public enum TrophyBackgroundType
		{
			None,
			Rect,
			Circle
		}

		/// <summary>
		/// Holds every field that any trophy kind might need; for a given Trophy most of them stay
		/// at their defaults, and Selectable can nest further Parameters.
		/// </summary>
		public class Parameters
		{
			public ResourceTypeId Resource;
			public TroopsTypeId Troop;
			public Types Trophy;
			public RatingTypes Rating;
			public double DoubleValue;
			public MessageInventoryItemData InventoryItem;
			public InventoryKeyData InventoryKey;
			public InventoryItemQuestBonus QuestInventoryItem;
			public int DailyQuestKind;
			public int BoostId;
			public int ResourceBoostIndex;
			public int TimeBoostIndex;
			public long Count;
			public string StringValue;
			public long GemId;
			public int TypeId;
			public int GemLevel;
			public bool GemChestCantBeOpen;
			public bool SectorTeleportDirectedType;
			public bool GemActivationAllowed;
			public Action<long, int, int> OnGemSelected;
			public long Weight;
			public TournamentStatsType? TournamentType;
			public BlackMarketPackType PackType;
			public UpdateSectorType UpdateSectorType;
			public bool NumberFormatRequired;
			public double Duration;
			public int SelectableId;
			public List<Parameters> Selectable;

			/// <summary>
			/// Produces the kind name, " : " and one kind-specific field; for example, Experience
			/// with Count 250 gives "Experience : 250". Kinds with an empty case, or with no case
			/// at all such as TemporalWorker, end right after the separator.
			/// </summary>
			public override string ToString()
			{
				var str = new System.Text.StringBuilder(Trophy.ToString());
				str.Append(" : ");
				switch(Trophy)
				{
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.Resources:
						str.Append(Resource);
						break;
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.Troops:
						break;
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.ResourceBoost:
						str.Append(ResourceBoostIndex);
						break;
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.TimeBoost:
						str.Append(TimeBoostIndex);
						break;
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.Experience:
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.SkillPoints:
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.Antigen:
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.PvpPoints:
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.VipPointsItem:
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.VipPoints:
						str.Append(Count);
						break;
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.Rating:
						str.Append(Rating);
						break;
					// GemLevel and TypeId are appended with no separator, so level 3 and type 12
					// print as "312".
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.Gem:
						str.Append(GemLevel);
						str.Append(TypeId);
						break;
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.Worker:
						break;
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.GlobalQuestBonus:
						break;
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.VipActivator:
						break;
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.ConstructionBlocks:
						break;
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.Robberies:
						break;
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.TroopsBoost:
						break;
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.GemChest:
						break;
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.GemRemoval:
						break;
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.GemSlotKey:
						break;
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.TournamentPoints:
						break;
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.SectorTeleport:
						break;
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.UpgradePack:
						break;
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.InventoryItem:
						break;
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.InventoryChest:
						break;
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.InventoryKey:
						break;
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.DiscardSkill:
						break;
					case Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types.SectorUpgradeItem:
						break;
				}
				return str.ToString();
			}

			/// <summary>
			/// Count is always set to zero. DoubleValue is cleared for every kind outside
			/// TournamentTophyTypesWithIndex, while kinds in that list, such as ResourceBoost, keep
			/// it.
			/// </summary>
			public void SetTrophyAmountZero()
			{
				if (!TournamentTophyTypesWithIndex.Contains(Trophy))
				{
					if (Trophy != Types.Resources)
					{
						DoubleValue = 0.0;
					}
					if (Trophy == Types.Resources && Count > 0)
					{
						DoubleValue = 0.0;
					}
				}
				Count = 0;
			}
		}
		/// <summary>
		/// AggressivepackItemsWithTopIndex is a subset of ItemsWithTopIndex: all three of its kinds
		/// also appear there.
		/// </summary>
		public static readonly Types[] AggressivepackItemsWithTopIndex = new Types[] { Types.TimeBoost, Types.DiscardSkill, Types.AutoMoveTroopsBunkerItem };
		public static readonly Types[] ItemsWithTopIndex = new Types[] { Types.Resources, Types.TimeBoost, Types.ResourceBoost, Types.VipActivator, Types.DiscardSkill, Types.TroopsBoost, Types.ConsumptionReduce, Types.AutoMoveTroopsBunkerItem };
		/// <summary>
		/// SetTrophyAmountZero reads this array to decide which kinds keep DoubleValue. The field
		/// is a readonly reference, but the array's elements can still be changed.
		/// </summary>
		public static readonly Types[] TournamentTophyTypesWithIndex = new Types[] { Types.Resources, Types.ResourceBoost, Types.VipActivator, Types.VipPointsItem, Types.TroopsBoost };
	}


}
