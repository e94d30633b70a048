/*
 * Reads a user's experience and level state and derives experience rewards and skill bonuses from
 * it. The constructor takes the account, skill and common parts of the user's game data once, and
 * every getter reads from them. GetPoints turns a building or technology at a given level into
 * experience points using static level data and the shop's price for the object. The bonus methods
 * sum the effect values of the user's skills that match a skill effect type, each at its current
 * level. The writable subclass changes the same account data and raises the OnChanged and
 * OnLevelChanged events declared here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Skills;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Users
{
	public abstract class ExperienceWrapperReadOnly
	{
		protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
		protected readonly UserAccount AccountData;
		protected readonly UserSkillData SkillData;
		protected readonly UserCommonData CommonData;
		protected readonly UserWrapper User;

		public UserEvent OnChanged = new UserEvent("Experience.OnChanged");
		public UserEvent OnLevelChanged = new UserEvent("Experience.OnLevelChanged");

		protected ExperienceWrapperReadOnly(User user, UserWrapper wrapper)
		{
			AccountData = user.GameData.Account.MustBeUpdatable();
			SkillData = user.GameData.SkillData.MustBeUpdatable();
			CommonData = user.GameData.CommonData.MustBeUpdatable();
			User = wrapper;
		}

		public int Level
		{
			get { return AccountData.Level; }
		}

		/// <summary>
		/// Set by the writable subclass to the level held before the last level-up and reset to
		/// null after a level drop; it is null until one of these happens.
		/// </summary>
		public int? OldLevel { get; protected set; }
		
		public long Experience
		{
			get { return AccountData.Experience; }
		}

		/// <summary>
		/// Sign in time of user from whose account the last time logined to game (two sessions back).
		/// </summary>
		public DateTime? PrevSignInTime
		{
			get { return CommonData.LastSignInTimePrev; }
		}

		public DateTime RegistratinTime
		{
			get { return CommonData.RegistrationTime; }
		}

		/// <summary>
		/// Determines if user is novice that is protected from attacks;
		/// checks user level and how much time has passed since registration;
		/// check NoviceUserDays and NoviceUserLevel static data values.
		/// </summary>
		public bool IsUserUnderNoviceProtection()
		{
			// All three conditions must hold; elapsed time is measured from registration to the
			// user's normalization time, not the wall clock, and both limits are inclusive, so
			// with NoviceUserDays 7 a user exactly 7 days in is still protected.
			return AppModel.Settings.Features.Unit.NoviceProtectionEnabled
				   && (this.User.Normalization.Time - this.User.Experience.RegistratinTime).TotalDays <= StaticData.Current.NoviceUserDays
				   && this.User.Experience.Level <= StaticData.Current.NoviceUserLevel;
		}

		/// <summary>
		/// With forNextLevel the target is one level above the object, or two when it is in
		/// progress; a target beyond the type's LevelsCount yields 0. A null object throws, and so
		/// does a type that is neither a building nor a technology.
		/// </summary>
		public int GetPoints(SceneObject sceneObject, bool forNextLevel)
		{
			if (sceneObject == null)
				throw new ArgumentNullException("sceneObject");
			int level = sceneObject.Level;
			if (forNextLevel)
			{
				level++;
				if (sceneObject.InProgress) level++;

				var saleableInfo = sceneObject.Type.SaleableInfo;
				if (saleableInfo.LevelsCount < level) return 0;
			}
			bool isBuilding = sceneObject.Type.IsBuilding;
			bool isFunctional = isBuilding && sceneObject.Type.BuildingInfo.IsFunctional;
			bool isApplyBonusForBuilding = isBuilding && !sceneObject.Type.BuildingInfo.NotApplyBonusForBuilding;
			bool isTechnology = sceneObject.Type.IsTechnology;
			bool requiresDrawings = isTechnology && User.Technologies.TechnologyRequiresDrawings(sceneObject.Type);
			if (!isTechnology && !isBuilding)
				throw new InvalidOperationException("Method could add points for buildings or technologies only");
			// Any target level above 1 counts as an upgrade, which selects the upgrade point
			// values below.
			bool upgrade = level > 1;
			StaticUserLevelData data = StaticData.Current.UserLevelData;

			int points = 0;
			if (isBuilding)
			{
				if (isFunctional && !upgrade) points = data.BuildingFunctionalPoints;
				if (isFunctional && upgrade) points = data.BuildingFunctionalUpgradePoints;
				if (!isFunctional)
				{
					BuildingTypeInfo typeInfo = sceneObject.Type.BuildingInfo;
					// A building with no defensive kind is treated as a wall, so it falls into the
					// footprint-area branch.
					DefensiveKind kind = typeInfo.DefensiveKind == null ? DefensiveKind.Wall : typeInfo.DefensiveKind.Value;
					Resources buildingPrice = User.Shop.GetPrice(sceneObject.Type, level, false);
					// These kinds earn a fifth of the gold price, truncated: 1250 gold gives 250
					// points. Other non-functional kinds earn their footprint area, e.g. 3 by 4
					// gives 12, only when the gold price is positive and both sizes are set.
					if (kind == DefensiveKind.Gate || kind == DefensiveKind.NotSet || kind == DefensiveKind.Tower || kind == DefensiveKind.DefenseObjects || kind == DefensiveKind.Road)
						points = (int)(buildingPrice.GoldMoney / 5);
					else if (buildingPrice.GoldMoney > 0 && sceneObject.Type.GraphicsInfo.SizeX != null && sceneObject.Type.GraphicsInfo.SizeY != null)
						points = sceneObject.Type.GraphicsInfo.SizeX.Value * sceneObject.Type.GraphicsInfo.SizeY.Value;
				}
				// Buildings flagged NotApplyBonusForBuilding earn nothing, whatever the branches
				// above computed.
				if (!isApplyBonusForBuilding)
					points = 0;
			}
			if (isTechnology)
			{
				if (upgrade) points = data.TechnologyUpgradePoints;
				else points = requiresDrawings ? data.TechnologyWithDrawingsLearnedPoints : data.TechnologyLearnedPoints;
			}
			return points;
		}

		public long GetNeededExperience()
		{
			// PointsForLevel[Level] is the threshold of the next level: at level 3 with threshold
			// 500 and 420 experience, 80 more are needed.
			return StaticData.Current.UserLevelData.PointsForLevel[Level] - Experience;
		}

		public double GetResourcesConsumptionBonus()
		{
			return GetBonus(SkillEffectTypeId.TroopsResourcesConsumtion);
		}

		public double GetMutationCostBonus()
		{
			return GetBonus(SkillEffectTypeId.MutationCost);
		}

		public double GetMutationBonus()
		{
			// Scales the summed mutation cost value by 0.01, so a total of 15 becomes 0.15.
			return GetMutationCostBonus() * 0.01;
		}

		public int GetAdditionalRobberyCountBonus()
		{
			// The cast truncates a fractional sum toward zero, e.g. 2.7 becomes 2.
			return (int)GetBonus(SkillEffectTypeId.AdditionalRobberyCount);
		}

		public int GetAdditionalOccupiedLocationsBonus()
		{
			return (int)GetBonus(SkillEffectTypeId.OccupiedLocationsLimit);
		}

		/// <summary>
		/// Returns 0 without skill data. A skill at level 0 adds nothing; otherwise its effect
		/// value is read from LevelInfos at index level minus one.
		/// </summary>
		private double GetBonus(SkillEffectTypeId skillEffectTypeId)
		{
			if (SkillData == null)
				return 0;

			double bonus = 0;
			var skills = SkillData.Skills.Where(skill => skill.SkillType.EffectTypeId == skillEffectTypeId);
			foreach (var skill in skills)
			{
				bonus += skill.ConstructionInfo.Level != 0 ?
					skill.SkillType.LevelInfos[skill.ConstructionInfo.Level - 1].EffectValue :
					0;
			}

			return bonus;
		}

		/// <summary>
		/// Returns null without skill data, otherwise a map from affected type id to the summed
		/// bonus. Only skills above level 0 with a non-null affected list count; two skills both
		/// affecting type 5 with values 10 and 5 give 5 → 15.
		/// </summary>
		public Dictionary<int, double> GetTroopsTrainingBonus()
		{
			if (SkillData == null)
				return null;

			var bonus = new Dictionary<int, double>();

			var skills = SkillData.Skills.Where(
				s => s.SkillType.EffectTypeId == SkillEffectTypeId.TroopsTrainingSpeed &&
				     s.SkillType.AffectedTypes != null &&
				     s.ConstructionInfo.Level > 0);

			foreach (var skill in skills)
			{
				var skillBonus = skill.SkillType.GetLevelInfo(skill.ConstructionInfo.Level).EffectValue;

				foreach (var buildingType in skill.SkillType.AffectedTypes)
				{
					if (!bonus.ContainsKey(buildingType))
						bonus.Add(buildingType, skillBonus);
					else
						bonus[buildingType] += skillBonus;
				}
			}

			return bonus;
		}

		public double GetTechnologyResearchSpeedBonus(UserReadContext ctx)
		{
			return GetBonus(SkillEffectTypeId.TechnologyResearchSpeed);
		}
	}
}
