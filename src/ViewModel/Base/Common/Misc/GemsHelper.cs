/*
 * Helpers for the gem screens. They group owned gems, gem chests and gem removal items into
 * counted display entries, pick gems for crafting and give sort orders for gems and black market
 * items. They also check gem levels against the gem lab's craft limit and build the localized
 * bonus strings. Static data and the localizer are read on each call, and user state is read only
 * when picking crafting gems. GetGroupBonusesList walks GetGemBonusTypes and asks GetGemBonusText
 * for each type.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.ViewModel.Base.Popups.ActivategemPopup;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.ViewModel.Base.Common.Misc
{
	public static class GemsHelper
	{
		public enum FilterGemTroopsType
		{
			All,
			Attack,
			Deffence
		}

		/// <summary>
		/// All is -1 so that GetGemBonusTypes can drop it by skipping negative values, leaving the
		/// five bonus kinds that the switches below handle.
		/// </summary>
		public enum GemBonusType
		{
			All = -1,
			Attack,
			DefenceInfantry,
			DefenceArmoured,
			DefenceArtillery,
			DefenceAerospace
		}

		/// <summary>
		/// One display entry for a group of identical items; Id is the id of the first item met in
		/// the group, and Count is how many the group holds.
		/// </summary>
		public class GemVo
		{
			public long Id;

			public int TypeId;

			public int Level;

			public int Count;

			public Types Type;
		}

		/// <summary>
		/// Inclusive range check on the enum's numeric values, so any id lying numerically between
		/// the two bounds counts as a bonus chest.
		/// </summary>
		public static bool IsGemChestBonus(int typeId)
		{
			return typeId >= (int)BlackMarketItemId.Gem1ChestLvl1Bonus && typeId <= (int)BlackMarketItemId.Gem2ChestsLvl3To5Bonus;
		}

		/// <summary>
		/// GemVo does not override equality, so Union compares by reference; every entry is a new
		/// object, so nothing is dropped and the result is chests, then removals, then gems. A null
		/// removals argument adds no entries.
		/// </summary>
		public static IEnumerable<GemVo> GetGemsVoList(IEnumerable<SceneObject> gems, IEnumerable<UserBlackMarketItem> chests, IEnumerable<UserBlackMarketItem> removals = null)
		{
			return GetGemVoDic(chests).Union(GetGemVoDic(removals)).Union(GetGemVoDic(null, gems));
		}

		private static IEnumerable<GemVo> GetGemVoDic(IEnumerable<UserBlackMarketItem> blackMarketItems = null, IEnumerable<SceneObject> gems = null)
		{
			// Black market items are keyed by type id alone, and gems by type id and level, so
			// each source is grouped independently of the other.
			Dictionary<int, GemVo> gemVosByKey = new Dictionary<int, GemVo>();
			if (blackMarketItems != null)
			{
				foreach (UserBlackMarketItem item in blackMarketItems)
				{
					int key = (int)item.TypeId;
					if (!gemVosByKey.TryGetValue(key, out GemVo gemVo))
					{
						// Ids outside the extractor range stay GemChest, including ids that fall
						// in neither range.
						Types type = Types.GemChest;
						if ((int)item.TypeId >= (int)BlackMarketItemId.Gem2ChestsLvl1 && (int)item.TypeId <= (int)BlackMarketItemId.Gem2ChestsLvl3To5)
						{
							type = Types.GemChest;
						}
						else if ((int)item.TypeId >= (int)BlackMarketItemId.GemExtractorLvl1To4 && (int)item.TypeId <= (int)BlackMarketItemId.GemExtractorLvl1To12Bonus)
						{
							type = Types.GemRemoval;
						}
						gemVo = new GemVo
						{
							Id = item.Id,
							Level = 0,
							TypeId = (int)item.TypeId,
							Type = type
						};
						gemVosByKey[key] = gemVo;
					}
					// A new entry starts with Count 0, so the first item of a group leaves it at
					// 1.
					gemVo.Count++;
				}
			}
			if (gems != null)
			{
				foreach (SceneObject gem in gems)
				{
					// Gems of one type but different levels form separate entries; for example,
					// type 7 at level 3 gives key 703 and at level 4 gives key 704.
					int key = gem.TypeId * 100 + gem.Level;
					if (!gemVosByKey.TryGetValue(key, out GemVo gemVo))
					{
						gemVo = new GemVo
						{
							Id = gem.Id,
							TypeId = gem.TypeId,
							Level = gem.Level,
							Type = Types.Gem
						};
						gemVosByKey[key] = gemVo;
					}
					gemVo.Count++;
				}
			}
			return gemVosByKey.Values;
		}

		/// <summary>
		/// Zero-based offset from Gem2ChestsLvl1: that id gives 0 and the next enum value gives 1.
		/// </summary>
		public static int GetChestIconIndex(int typeId)
		{
			return typeId - (int)BlackMarketItemId.Gem2ChestsLvl1;
		}

		public static int GetRemovalIconIndex(int typeId)
		{
			return typeId - (int)BlackMarketItemId.GemExtractorLvl1To4;
		}

		/// <summary>
		/// Returns at most two gems matching both type and level, in the order the user's gem
		/// collection yields them, and fewer if not enough are held. The read context is disposed
		/// before the list is returned.
		/// </summary>
		public static List<SceneObject> GetGemIdsForCrafting(int typeId, int level)
		{
			int matchCount = 0;
			List<SceneObject> gemsForCrafting = new List<SceneObject>();
			using (UserReadContext userReadContext = AppModel.ReadUser())
			{
				foreach (SceneObject gem in userReadContext.Gem.Gems)
				{
					if (matchCount >= 2)
					{
						break;
					}
					if (gem.TypeId == typeId && gem.Level == level)
					{
						gemsForCrafting.Add(gem);
						matchCount++;
					}
				}
			}
			return gemsForCrafting;
		}

		/// <summary>
		/// Comparison delegate that orders items ascending by their BlackMarketItemId value.
		/// </summary>
		public static int SortGemChestsRemovalsByTypeId(UserBlackMarketItem chest1, UserBlackMarketItem chest2)
		{
			BlackMarketItemId typeId = chest1.TypeId;
			BlackMarketItemId typeId2 = chest2.TypeId;
			if (typeId > typeId2)
			{
				return 1;
			}
			if (typeId < typeId2)
			{
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// Orders gems ascending by the score from CalculateSValue.
		/// </summary>
		public static int SortGemsByInfluenceType(SceneObject gem1, SceneObject gem2, int gemLevelHighest)
		{
			int score1 = CalculateSValue(gem1, gemLevelHighest);
			int score2 = CalculateSValue(gem2, gemLevelHighest);
			if (score1 > score2)
			{
				return 1;
			}
			if (score1 < score2)
			{
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// Builds a sort score from four parts: 1000 for a positive attack bonus, else 2000; 200 to
		/// 500 by the troop group of the first affected type, and nothing for other groups; 5000
		/// when the level exceeds gemLevelHighest; and 20 minus the level, so higher levels come
		/// first within a bucket. For example, an infantry attack gem at level 3 with
		/// gemLevelHighest 5 scores 1000+500+17 = 1517. LevelInfos is indexed by Level-1, so Level
		/// must be at least 1.
		/// </summary>
		private static int CalculateSValue(SceneObject gem, int gemLevelHighest)
		{
			int score = 0;
			int typeId = gem.Type.GemInfo.AffectedTypes.First();
			TroopsGroupId groupId = StaticData.GetObjectType(typeId).TroopsInfo.GroupId;
			GemBonus bonuses = gem.Type.GemInfo.LevelInfos[gem.Level - 1].Bonus;
			if (bonuses.AttackBonus > 0.0)
			{
				score += 1000;
			}
			else
			{
				score += 2000;
			}
			if (groupId == TroopsGroupId.Aerospace)
			{
				score += 200;
			}
			else if (groupId == TroopsGroupId.Artillery)
			{
				score += 300;
			}
			else if (groupId == TroopsGroupId.Armoured)
			{
				score += 400;
			}
			else if (groupId == TroopsGroupId.Infantry)
			{
				score += 500;
			}
			if (gem.Level > gemLevelHighest)
			{
				score += 5000;
			}
			score += 20 - gem.Level;
			return score;
		}

		/// <summary>
		/// Plain and bonus extractors of the same level range share a title, and any other id gives
		/// an empty string.
		/// </summary>
		public static string GetRemovalTitle(int typeId)
		{
			switch ((BlackMarketItemId)typeId)
			{
			case BlackMarketItemId.GemExtractorLvl1To4:
			case BlackMarketItemId.GemExtractorLvl1To4Bonus:
				return Localizer.Instance.Localize("controls-trophyItem-gemRemoval4lvl");
			case BlackMarketItemId.GemExtractorLvl1To8:
			case BlackMarketItemId.GemExtractorLvl1To8Bonus:
				return Localizer.Instance.Localize("controls-trophyItem-gemRemoval8lvl");
			case BlackMarketItemId.GemExtractorLvl1To12:
			case BlackMarketItemId.GemExtractorLvl1To12Bonus:
				return Localizer.Instance.Localize("controls-trophyItem-gemRemoval12lvl");
			default:
				return string.Empty;
			}
		}

		public static bool GetGemActivationState(int gemLabLevel, int level)
		{
			return CheckActivationAvailability(gemLabLevel, level);
		}

		/// <summary>
		/// When activation is blocked, the building level is passed to the localized text as its
		/// format argument.
		/// </summary>
		public static string GetActivationInfoText(bool activationAllowed, int buldingLevel)
		{
			return activationAllowed ? Localizer.Instance.Localize("popups-gems-activationGemPopup-attentionArticle") : Localizer.Instance.Localize("popups-gems-activationGemPopup-attentionArticle-gemHighLevel", buldingLevel);
		}

		public static string GetButtonText(bool activationAllowed)
		{
			return (!activationAllowed) ? Localizer.Instance.Localize("popups-gems-activationGemPopup-buttonUpdateBuildingLabel") : Localizer.Instance.Localize("forms-gems-activationGemsControl-buttonActivateLabel");
		}

		/// <summary>
		/// True only when the lab level defines a craft limit and the gem level does not exceed it,
		/// so a missing limit blocks activation.
		/// </summary>
		private static bool CheckActivationAvailability(int gemLabLevel, int level)
		{
			BuildingLevelInfo levelInfo = StaticData.GetObjectType(BuildingTypeId.BuildingIdGemsLab).BuildingInfo.GetLevelInfo(gemLabLevel);
			int? gemCraftLevelLimit = levelInfo.GemCraftLevelLimit;
			return gemCraftLevelLimit.HasValue && level <= gemCraftLevelLimit.Value;
		}

		/// <summary>
		/// Scans lab levels upward from the current one through LevelInfos.Length and returns the
		/// first whose limit is missing or at least gemLevel. Unlike CheckActivationAvailability, a
		/// missing limit counts as allowing the gem here. For example, if lab level 3 has limit 4
		/// and level 4 has limit 8, then gemLabLevel 3 with gemLevel 6 returns 4. If no level
		/// qualifies, the input level is returned unchanged.
		/// </summary>
		public static int GetRequiredGemLabLevel(int gemLabLevel, int gemLevel)
		{
			SceneObjectType objectType = StaticData.GetObjectType(BuildingTypeId.BuildingIdGemsLab);
			int levelCount = objectType.BuildingInfo.LevelInfos.Length;
			for (int i = gemLabLevel; i <= levelCount; i++)
			{
				BuildingLevelInfo levelInfo = objectType.BuildingInfo.GetLevelInfo(i);
				int? gemCraftLevelLimit = levelInfo.GemCraftLevelLimit;
				if (gemCraftLevelLimit.HasValue && gemLevel > gemCraftLevelLimit.Value)
				{
					continue;
				}
				gemLabLevel = i;
				break;
			}
			return gemLabLevel;
		}

		/// <summary>
		/// Lazy iterator over the enum values that skips the negative All member.
		/// </summary>
		private static IEnumerable<GemBonusType> GetGemBonusTypes()
		{
			Array values = Enum.GetValues(typeof(GemBonusType));
			foreach (object item in values)
			{
				if ((int)item >= 0)
				{
					yield return (GemBonusType)item;
				}
			}
		}

		/// <summary>
		/// Both outputs are reset first, so a false result leaves them empty. A bonus whose
		/// magnitude is at most double.Epsilon is treated as zero, and the All type matches no case
		/// and also returns false.
		/// </summary>
		private static bool GetGemBonusText(GemBonus bonus, GemBonusType bonusType, out string bonusValue, out string text)
		{
			bonusValue = string.Empty;
			text = string.Empty;
			if (bonus == null)
			{
				return false;
			}
			switch (bonusType)
			{
			case GemBonusType.Attack:
				if (Math.Abs(bonus.AttackBonus) > double.Epsilon)
				{
					bonusValue = Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value", bonus.AttackBonus);
					text = Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-attackBonus");
				}
				break;
			case GemBonusType.DefenceInfantry:
				if (Math.Abs(bonus.DefenceInfantryBonus) > double.Epsilon)
				{
					bonusValue = Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value", bonus.DefenceInfantryBonus);
					text = Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-defenceInfantryBonus");
				}
				break;
			case GemBonusType.DefenceArmoured:
				if (Math.Abs(bonus.DefenceArmouredBonus) > double.Epsilon)
				{
					bonusValue = Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value", bonus.DefenceArmouredBonus);
					text = Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-defenceArmouredBonus");
				}
				break;
			case GemBonusType.DefenceArtillery:
				if (Math.Abs(bonus.DefenceArtilleryBonus) > double.Epsilon)
				{
					bonusValue = Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value", bonus.DefenceArtilleryBonus);
					text = Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-defenceArtilleryBonus");
				}
				break;
			case GemBonusType.DefenceAerospace:
				if (Math.Abs(bonus.DefenceAerospaceBonus) > double.Epsilon)
				{
					bonusValue = Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value", bonus.DefenceAerospaceBonus);
					text = Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-defenceAerospaceBonus");
				}
				break;
			}
			return !string.IsNullOrEmpty(bonusValue);
		}

		/// <summary>
		/// The first nonzero bonus in this fixed order wins; null means every bonus is zero.
		/// </summary>
		public static GemBonusType? GetGemBonusType(GemBonus bonus)
		{
			if (Math.Abs(bonus.AttackBonus) > double.Epsilon)
			{
				return GemBonusType.Attack;
			}
			if (Math.Abs(bonus.DefenceInfantryBonus) > double.Epsilon)
			{
				return GemBonusType.DefenceInfantry;
			}
			if (Math.Abs(bonus.DefenceArmouredBonus) > double.Epsilon)
			{
				return GemBonusType.DefenceArmoured;
			}
			if (Math.Abs(bonus.DefenceArtilleryBonus) > double.Epsilon)
			{
				return GemBonusType.DefenceArtillery;
			}
			if (Math.Abs(bonus.DefenceAerospaceBonus) > double.Epsilon)
			{
				return GemBonusType.DefenceAerospace;
			}
			return null;
		}

		/// <summary>
		/// Collects each troop group once, in first-seen order, and skips types without troops
		/// info. A null input gives null rather than an empty list.
		/// </summary>
		public static List<int> GetAffectedTroopGroupsList(IEnumerable<int> affectedTypes)
		{
			if (affectedTypes == null)
			{
				return null;
			}
			List<int> troopGroups = new List<int>();
			foreach (int affectedType in affectedTypes)
			{
				SceneObjectType objectType = StaticData.GetObjectType(affectedType);
				if (objectType != null && objectType.TroopsInfo != null && !troopGroups.Contains((int)objectType.TroopsInfo.GroupId))
				{
					troopGroups.Add((int)objectType.TroopsInfo.GroupId);
				}
			}
			return troopGroups;
		}

		public static string GetAffectedTypesString(IEnumerable<int> affectedGroups)
		{
			if (affectedGroups == null)
			{
				return string.Empty;
			}
			string text = string.Empty;
			foreach (int affectedGroup in affectedGroups)
			{
				// Each pass overwrites text, so the result is the title of the last group only,
				// and an empty sequence gives an empty string.
				text = Localizer.Instance.Localize(TroopsLocalizationHelper.GetTroopsGroupIdTitle(affectedGroup));
			}
			return text;
		}

		public static string GetAffectedFunctionString(GemBonus bonus)
		{
			// A positive attack bonus maps to kind 0, and anything else, including zero, maps to
			// kind 1.
			int kind = (!(bonus.AttackBonus > 0.0)) ? 1 : 0;
			return TroopsTypeInfoHelper.GetUnitKind((TroopsKindId)kind);
		}

		/// <summary>
		/// Lazily yields one state per bonus type with a nonzero value, in enum order. When
		/// showText is false, Text is blanked but Value is kept. A null bonus yields nothing,
		/// because GetGemBonusText returns false for it.
		/// </summary>
		public static IEnumerable<GemBonusItemContext.State> GetGroupBonusesList(GemBonus bonus, bool showText)
		{
			foreach (GemBonusType group in GetGemBonusTypes())
			{
				string bonusValue;
				string text;
				if (GetGemBonusText(bonus, group, out bonusValue, out text))
				{
					yield return new GemBonusItemContext.State
					{
						BonusType = group,
						Value = bonusValue,
						Text = ((!showText) ? string.Empty : text),
						Bonuses = bonus
					};
				}
			}
		}

		/// <summary>
		/// Formats a localized label, then a plus sign and the value. Zero values are not filtered
		/// here, and All gives an empty string.
		/// </summary>
		public static string GetBonusTroopsTypeInfluence(GemBonusType bonusType, GemBonus bonuses)
		{
			switch (bonusType)
			{
			case GemBonusType.Attack:
				return $"{Localizer.Instance.Localize("forms-unitInfo-troopsKindAttacking")}: +{Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value", bonuses.AttackBonus)}";
			case GemBonusType.DefenceInfantry:
				return $"{Localizer.Instance.Localize("forms-common-troopsGroupIdInfantry")}: +{Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value", bonuses.DefenceInfantryBonus)}";
			case GemBonusType.DefenceArmoured:
				return $"{Localizer.Instance.Localize("forms-common-troopsOrderIdArmoured")}: +{Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value", bonuses.DefenceArmouredBonus)}";
			case GemBonusType.DefenceArtillery:
				return $"{Localizer.Instance.Localize("forms-common-troopsOrderIdArtillery")}: +{Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value", bonuses.DefenceArtilleryBonus)}";
			case GemBonusType.DefenceAerospace:
				return $"{Localizer.Instance.Localize("forms-common-troopsOrderIdAerospace")}: +{Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value", bonuses.DefenceAerospaceBonus)}";
			default:
				return string.Empty;
			}
		}
	}
}
