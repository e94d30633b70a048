/*
 * Builds the view model for a player profile form by filling observable properties with
 * experience, VIP state, troop counts, sector defence, resource income and its bonus breakdown,
 * diplomacy counts and ratings. Subscribe starts a ratings request whose success fills the rating
 * texts, and registers the model events the form watches through Subscriber. Refresh recomputes
 * everything by calling the Update helpers in turn, while RefreshOnNormalized only reruns
 * SetDynamicData for stored resources, boost timers and the VIP countdown. During UpdateResources,
 * GetBoost stores black-market item ids in private fields, and the boost click handlers later use
 * those ids to buy or activate a boost, so clicks rely on an earlier refresh. Several protected
 * virtual methods let subclasses replace single values such as ratings or defence figures.
 */
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Skills;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Vip;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.Settings;
using Assets.ViewModel.Base.Popups;
using System;
using System.Linq;
using System.Reflection;

namespace Assets.ViewModel.Base.Forms.UserInfo
{
	public partial class UserProfileContext : FormContext
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Localization key shared by every per-hour income and expense text in UpdateResources.
		/// </summary>
		private const string PerHour = "forms-userInfo-perHour";
		/// <summary>
		/// Percent scale for the consumption multiplier: two reductions in percent, each subtracted
		/// from 100, are multiplied and divided by 100 * 100 to give a fraction.
		/// </summary>
		private const int ScaleValue = 100;

		public readonly BoolProperty IsCurrentUser = new BoolProperty();
		public readonly AvatarContext AvatarContext = new AvatarContext();
		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty MapPos = new StringProperty();
		public readonly StringProperty RankString = new StringProperty();
		public readonly BoolProperty IsNotCurrentUserAndHasAnAlliance = new BoolProperty();
		public readonly IntProperty Level = new IntProperty();
		public readonly FloatProperty LevelProgress = new FloatProperty();
		public readonly StringProperty Experience = new StringProperty();
		public readonly StringProperty TotalUnitsCount = new StringProperty();
		public readonly LongProperty AttackingUnitsCount = new LongProperty();
		public readonly LongProperty DefensiveUnitsCount = new LongProperty();
		public readonly LongProperty ReconUnitsCount = new LongProperty();
		public readonly StringProperty SectorDefenceBonus = new StringProperty();//БОНУС ЗАЩИТЫ СЕКТОРА
		public readonly StringProperty WallsDefence = new StringProperty();//ЗАЩИТА СТЕН
		public readonly StringProperty RobotsDefence = new StringProperty();//ЗАЩИТА РОБОТОВ
		public readonly StringProperty TurretsDefence = new StringProperty();//ЗАЩИТА БАШЕН
		public readonly StringProperty SectorDefence = new StringProperty();//ЗАЩИТА ГОРОДА
		public readonly StringProperty DecorDefence = new StringProperty();//ЗАЩИТА СКИНА
		public readonly StringProperty FullDefence = new StringProperty();
		public readonly StringProperty MoneyExps = new StringProperty();
		public readonly StringProperty CleanMoneyExps = new StringProperty();//ОЧИЩЕННЫЕ РАСХОДЫ НА ЮНИТОВ
		public readonly StringProperty MoneySkillBonus = new StringProperty();//БОНУС ОТ ОПЫТА НА РЕСУРСЫ
		public readonly StringProperty MoneyFinancialCorporationBonus = new StringProperty();//БОНУС ОТ ФИНАНСОВОЙ КОРПОРАЦИИ НА РЕСУРСЫ
		public readonly StringProperty TotalMoneySpeed = new StringProperty();//СУММАРНОЕ ПРОИЗВОДСТВО МОНЕТ
		public readonly StringProperty MoneySpeed = new StringProperty();//ДОХОДЫ ОТ ЗДАНИЙ
		public readonly StringProperty TitaniteSpeed = new StringProperty();
		public readonly StringProperty UraniumSpeed = new StringProperty();
		public readonly StringProperty CleanMoneySpeed = new StringProperty();
		public readonly StringProperty CleanUraniumSpeed = new StringProperty();
		public readonly StringProperty CleanTitaniteSpeed = new StringProperty();
		public readonly StringProperty Money = new StringProperty();
		public readonly StringProperty Titanite = new StringProperty();
		public readonly StringProperty Uranium = new StringProperty();
		public readonly FloatProperty MoneyProgress = new FloatProperty();
		public readonly FloatProperty TitaniteProgress = new FloatProperty();
		public readonly FloatProperty UraniumProgress = new FloatProperty();
		public readonly StringProperty MoneyBoostTime = new StringProperty();
		public readonly StringProperty UraniumBoostTime = new StringProperty();//ВРЕМЯ УРАНОВОГО УСКОРИТЕЛЯ
		public readonly StringProperty TitaniteBoostTime = new StringProperty();//ВРЕМЯ ТИТАНОВОГО УСКОРИТЕЛЯ
		public readonly StringProperty UraniumTechnologiesBonus = new StringProperty();//ДОП. ДОХОД НА УР.
		public readonly StringProperty TitaniteTechnologiesBonus = new StringProperty();//ДОП. ДОХОД НА ТИТАН
		public readonly StringProperty UraniumRigBonus = new StringProperty();//БОНУС БУРОВОЙ НА УР.
		public readonly StringProperty TitaniteRigBonus = new StringProperty();//БОНУС БУРОВОЙ НА ТИТАН
		public readonly StringProperty UraniumPreparationFactoryBonus = new StringProperty();//БОНУС УРАНОВОГО ПРЕДПРИЯТИЯ НА УР. 
		public readonly StringProperty MetallurgicalComplexBonus = new StringProperty();//БОНУС Металлургического комплекса на ТИТАН
		public readonly StringProperty MoneyBoost = new StringProperty();//ВНУТРИИГРОВОЕ УСКОРЕНИЕ НА ДОХОДЫ В ЧАС
		public readonly IntProperty MoneyBoostState = new IntProperty();//КУПЛЕНО УСКОРЕНИЕ НА РЕСУРСЫ В ЧАС
		public readonly StringProperty UraniumBoost = new StringProperty();//ВНУТРИИГРОВОЕ УСКОРЕНИЕ НА УР В ЧАС
		public readonly IntProperty UraniumBoostState = new IntProperty();//КУПЛЕНО УСКОРЕНИЕ НА УР В ЧАС
		public readonly StringProperty TitaniteBoost = new StringProperty();//ВНУТРИИГРОВОЕ УСКОРЕНИЕ НА ТИТАН В ЧАС
		public readonly IntProperty TitaniteBoostState = new IntProperty();//КУПЛЕНО УСКОРЕНИЕ НА ТИТАН В ЧАС
		public readonly StringProperty MoneyConsumptionReduce = new StringProperty();//СНИЖЕНИЕ РАСХОДОВ НА ЮНИТОВ
		public readonly StringProperty MoneyBonusTime = new StringProperty();
		public readonly StringProperty UraniumVipBonus = new StringProperty();//БОНУС КАЛЬКУЛЯТОРА УР ОТ ВИП
		public readonly StringProperty TitaniteVipBonus = new StringProperty();//БОНУС КАЛЬКУЛЯТОРА ТИТ ОТ ВИП
		public readonly StringProperty MoneyVipBonus = new StringProperty();//БОНУС КАЛЬКУЛЯТОРА Ден ОТ ВИП
		public readonly StringProperty UraniumLogisticBonus = new StringProperty();//БОНУС КАЛЬКУЛЯТОРА УР ОТ ЛОГИСТИЧЕСКОГО ЦЕНТРА
		public readonly StringProperty TitaniteLogisticBonus = new StringProperty();//БОНУС КАЛЬКУЛЯТОРА ТИТ ОТ ЛОГИСТИЧЕСКОГО ЦЕНТРА
		public readonly StringProperty MoneyLogisticBonus = new StringProperty();//БОНУС КАЛЬКУЛЯТОРА Ден ОТ ЛОГИСТИЧЕСКОГО ЦЕНТРА
		public readonly StringProperty Allies = new StringProperty();
		public readonly StringProperty Enemies = new StringProperty();
		public readonly StringProperty AttackRating = new StringProperty();
		public readonly StringProperty DefenceRating = new StringProperty();
		public readonly StringProperty RobberyRating = new StringProperty();
		public readonly StringProperty RaidRating = new StringProperty();
		public readonly IntProperty VipLevel = new IntProperty(0);
		public readonly IntProperty VipPoints = new IntProperty(0);
		public readonly BoolProperty VipStatusActive = new BoolProperty();
		public readonly FloatProperty VipActiveProgress = new FloatProperty();
		public readonly StringProperty VipActiveTime = new StringProperty();
		public readonly GooglePlayGamesContext GooglePlayGames = new GooglePlayGamesContext();
		public readonly BoolProperty CanSwitchCluster = new BoolProperty();
		public readonly ServerInfoContext ServerInfo = new ServerInfoContext();
		public readonly BoolProperty IsLevelUpAvailable = new BoolProperty();

		/// <summary>
		/// These black-market item ids start at -1, meaning no item found; BuyAccelerationBoost and
		/// UseAccelerationBoost return early on -1. Only GetBoost assigns them, when it finds a
		/// matching priced item.
		/// </summary>
		private int _titaniteItemId = -1;
		private int _uraniumItemId = -1;
		private int _moneyItemId = -1;

		/// <summary>
		/// Set in Refresh from the notes of AppModel.UserId; OnSelectAvatar and OnGoToOnMap read
		/// it.
		/// </summary>
		protected Model.Base.Gameplay.Users.Notes.UserNote UserNote;

		/// <summary>
		/// Only sets the help and title texts; all data is filled later by Refresh.
		/// </summary>
		protected override void Initialize(Model.Base.Gameplay.UserReadContext user)
		{
			HelpText.Set("controls-wizardPopup-userInfoAssistantOnly");
			TitleText.SetLocalizedValue("forms-userInfo-title");
		}

		protected override void EnableChildren()
		{
			((IContext)GooglePlayGames).Enable();
		}

		/// <summary>
		/// Marks the form dirty and resubscribes so Subscribe and Refresh run again on the next
		/// update; returns this so the call can be chained when opening the form.
		/// </summary>
		public UserProfileContext Set()
		{			
			//в подписчике не обновляется стоимость буста
			MarkAsDirtyAndResubscribe();

			return this;
		}

		protected override void Subscribe(Model.Base.Gameplay.UserReadContext user)
		{
			// The ratings come from a separate command; SetRatings runs only when it succeeds, so
			// until then the rating texts keep their earlier values.
			var getUserRatingsCmd = new GetUserRatingsCmd(user.Id);
			getUserRatingsCmd.IfOk(cmd =>
			{
				SetRatings();
			}).Execute();

			Subscriber.EnableOnNormalized(user);

			Subscriber.Enable(user.Sector.OnUserInfoChanged);

			Subscriber.Enable(user.Experience.OnChanged);

			Subscriber.Enable<SceneObject>(user.Sector.OnBuildingFinished);
			Subscriber.Enable<SceneObject>(user.Sector.OnBuildingsRemoved);
			Subscriber.Enable(user.Sector.OnSkinChanged);

			Subscriber.Enable<Skill>(user.Skills.OnChanged);

			Subscriber.Enable(user.Locations.LocationsChanged);

			Subscriber.Enable<Troops>(user.Troops.OnTroopsChanged);
			Subscriber.Enable(user.Troops.OnLossesChanged);

			Subscriber.Enable(user.Construction.ResourceMiningBoostsChanged);

			Subscriber.Enable(user.Character.OnCharacterChanged);

			Subscriber.Enable(user.BlackMarket.ItemsChanged);

			Subscriber.Enable(AppModel.Social.GooglePlay.OnLoginStatusChaged);
		}

		/// <summary>
		/// Rebuilds every section from the model. The order matters: UpdateVip must run before
		/// SetDynamicData, which reads VipStatusActive, and UpdateResources runs GetBoost, which
		/// stores the item ids the boost buttons use.
		/// </summary>
		protected override void Refresh(Model.Base.Gameplay.UserReadContext user)
		{
			// Later steps read StaticData.Current without checks, so it fails here with a clear
			// message instead.
			if (AppModel.IsActive && StaticData.Current == null)
				throw new InvalidOperationException("Cannot init UserInfo without StaticData");

			UserNote = AppModel.UserNotes[AppModel.UserId];

			// Without a note for the current user nothing is updated, and all properties keep
			// their previous values.
			if (UserNote == null)
				return;

			AvatarContext.Set(UserNote);
			Name.Set(UserNote.SectorName);
			if (UserNote.MapPos != null)
				MapPos.Set(UserNote.MapPos.ToString());

			IsNotCurrentUserAndHasAnAlliance.Set(user.Alliance.UserRankId.HasValue);
			RankString.Set(user.Alliance.UserRankId.ToString());

			var clusters = AppModel.Auth.GetClusters();
			// Switching is offered only when more than one cluster is known; a null list counts as
			// none.
			CanSwitchCluster.Set(clusters != null && clusters.Count > 1);

			UpdateExperience(user);
			UpdateVip(user);
			UpdateUnits(user);
			UpdateSectorDefence(user);
			UpdateResources(user);
			UpdateDiplomacy(user);
			ServerInfo.Set();
			SetDynamicData(user);
			IsLevelUpAvailable.Set(PurchaseLevelUpPopupContext.IsExperiencePurchasingAvailable(user));
		}

		protected override void RefreshOnNormalized(Model.Base.Gameplay.UserReadContext user)
		{
			SetDynamicData(user);
		}

		/// <summary>
		/// PointsForLevel holds cumulative totals, so the text and bar show progress within the
		/// current level only. Example with [0, 100, 250]: level 1 with 60 points gives 60 - 0 = 60
		/// of 100 - 0 = 100, "60/100" and 0.6; level 2 with 160 points gives 60 of 150 and 0.4. A
		/// level equal to the array length shows the max-level text and a full bar; any other level
		/// clears the text and logs an error.
		/// </summary>
		private void UpdateExperience(Model.Base.Gameplay.UserReadContext user)
		{
			var points = user.Experience.Experience;
            var accumulatedExpPoints = StaticData.Current.UserLevelData.PointsForLevel;
			Level.Set(user.Experience.Level);
			if (Level > 0 && Level < accumulatedExpPoints.Length)
			{
				var pointsForLevel = accumulatedExpPoints[Level];
				var pointsForPrevLevel = accumulatedExpPoints[Level - 1];
				var levelPoints = points - pointsForPrevLevel;
				var pointsForNextLevel = pointsForLevel - pointsForPrevLevel;
				Experience.SetWithFormat("{0}/{1}", levelPoints, pointsForNextLevel);
				LevelProgress.Set(levelPoints / (float)pointsForNextLevel);
			}
			else if (Level == accumulatedExpPoints.Length)
			{
				Experience.SetLocalizedValue("forms-currentUserInfo-maxLevel");
				LevelProgress.Set(1);
			}
			else
			{
				Experience.Set(string.Empty);
				LevelProgress.Set(0);
				Log.Error("Achtung! Level <= 0. Exceptional case");
			}
		}


		/// <summary>
		/// Does nothing when the VIP feature is off, leaving the VIP properties at their earlier
		/// values. The status is active whenever ActiveState is non-null.
		/// </summary>
		private void UpdateVip(Model.Base.Gameplay.UserReadContext user)
		{
			if (!VipWrapper.VipFeatureEnabled(user)) return;
			VipStatusActive.Set(user.Vip.ActiveState != null);
			VipLevel.Set(user.Vip.VipLevel);
			VipPoints.Set(user.Vip.VipPoints);
		}

		/// <summary>
		/// Counts troops held by the user plus troops carried by this user's units that have a
		/// target; units with TargetUserId 0 are dropped before UnitsToTroops converts the rest.
		/// Every total, per kind and overall, is the sum of both capacities.
		/// </summary>
		private void UpdateUnits(Model.Base.Gameplay.UserReadContext user)
		{            
			var troops = user.Troops.Get();
			var troopsBatteries = user.Units.GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.Any, UnitFilterOwnerId.ThisUser, TroopsOrderId.All);
		    troopsBatteries.RemoveAll(unit => unit.TargetUserId == 0);

			var collectedTroops = user.Units.UnitsToTroops(user, troopsBatteries);

			SetTotalUnitsCount(troops.Capacity() + collectedTroops.Capacity());

			AttackingUnitsCount.Set(troops.GetTroopsOfKind(TroopsKindId.Attacking).Capacity() + collectedTroops.GetTroopsOfKind(TroopsKindId.Attacking).Capacity());
			DefensiveUnitsCount.Set(troops.GetTroopsOfKind(TroopsKindId.Defensive).Capacity() + collectedTroops.GetTroopsOfKind(TroopsKindId.Defensive).Capacity());
			ReconUnitsCount.Set(troops.GetTroopsOfKind(TroopsKindId.Recon).Capacity() + collectedTroops.GetTroopsOfKind(TroopsKindId.Recon).Capacity());
		}

		/// <summary>
		/// Virtual so a subclass can format the combined troop capacity differently.
		/// </summary>
		protected virtual void SetTotalUnitsCount(long troopsCapacity)
		{
			TotalUnitsCount.SetLocalizedValue("forms-userInfo-totalTroopsCount", troopsCapacity);
		}

		//ЗАЩИТА СЕКТОРА
		private void UpdateSectorDefence(Model.Base.Gameplay.UserReadContext user)
		{
			// The bonus line passes null instead of a slot kind to GetSectorDefence; the other
			// lines ask for a single slot kind each.
			SetSectorDefenceBonus(user);

			WallsDefence.Set(user.Sector.GetSectorDefence(Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info.SlotKindId.Gate));

			RobotsDefence.Set(GetRobotsDef(user));

			TurretsDefence.Set(user.Sector.GetSectorDefence(Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info.SlotKindId.Turrets));

			SectorDefence.Set(user.Sector.GetCitySkinDefencePower());

			DecorDefence.Set(GetDecorDef(user));
		}

		/// <summary>
		/// Virtual hook; by default reads the defence of the Decor slot kind.
		/// </summary>
		protected virtual int GetDecorDef(Model.Base.Gameplay.UserReadContext user)
		{
			return user.Sector.GetSectorDefence(Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info.SlotKindId.Decor);
		}

		/// <summary>
		/// Virtual hook; by default reads the defence of the Robots slot kind.
		/// </summary>
		protected virtual int GetRobotsDef(Model.Base.Gameplay.UserReadContext user)
		{
			return user.Sector.GetSectorDefence(Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info.SlotKindId.Robots);
		}		

		protected virtual void SetSectorDefenceBonus(Model.Base.Gameplay.UserReadContext user)
		{
			SectorDefenceBonus.SetLocalizedValue("forms-userInfo-defenceBonus", user.Sector.GetSectorDefence(null));
		}

		//РЕСУРСЫ
		private void UpdateResources(Model.Base.Gameplay.UserReadContext user)
		{
			// Shows current income and unit upkeep next to "clean" values, which divide the
			// current values by the product of all active bonuses to estimate them without those
			// bonuses.
			double unitResourcesTax = user.Resources.ResourcesConsumedByTroops.Money; // расход на юнитов в час
			double financialCorporationConsumptionBonus = user.ConstructionData.ConsumptionBonusPercent; // Понижение расхода на юнитов территорией
			double skillsConsumptionBonus = user.Experience.GetResourcesConsumptionBonus(); // Понижение расхода на юнитов скиллом
			ResourceConsumptionBonusBoost consumptionBoost = user.ConstructionData.GetActiveConsumptionBonusBoost();
			// The boost counts only when the active consumption boost is of type
			// ResourcesConsumptionMoney; otherwise the reduction is 0.
			int magicConsumptionBonus = (Equals(consumptionBoost, null) || consumptionBoost.TypeId != BoostTypeId.ResourcesConsumptionMoney) ? 0 : consumptionBoost.BoostPercentage; // Понижение расхода ускорениями

			// Example: corporation 10, skills 5, boost 20 gives (100 - 10 - 5) * (100 - 20) /
			// 10000 = 85 * 80 / 10000 = 0.68, so an upkeep of 68 per hour shows a clean upkeep of
			// 68 / 0.68 = 100.
			double resourceConsumptionMultiplier = (ScaleValue - financialCorporationConsumptionBonus - skillsConsumptionBonus) * (ScaleValue - magicConsumptionBonus) / (10000); // почищенный множитель
			MoneyConsumptionReduce.Set(GetBonusString(magicConsumptionBonus, false));
			MoneyExps.SetLocalizedValue(PerHour, Math.Round(unitResourcesTax));//расход на юнитов в час
			CleanMoneyExps.SetLocalizedValue(PerHour, Math.Round(unitResourcesTax / resourceConsumptionMultiplier));
			MoneySkillBonus.Set(GetBonusString(skillsConsumptionBonus, false));
			MoneyFinancialCorporationBonus.Set(GetBonusString(Math.Round(financialCorporationConsumptionBonus), false));

			// Money is taken from ResourcesMiningPerHour while uranium and titanite come from
			// ResourcesPerHour; the total money line below reads ResourcesPerHour.Money.
			double money = user.Resources.ResourcesMiningPerHour.Money;
			double uranium = user.Resources.ResourcesPerHour.Uranium;
			double titanite = user.Resources.ResourcesPerHour.Titanite;

			MoneySpeed.SetLocalizedValue(PerHour, Math.Round(money));    // к-во денег произведённых зданиями 
			TitaniteSpeed.SetLocalizedValue(PerHour, Math.Round(titanite));  // к-во титанита произведённых зданиями 
			UraniumSpeed.SetLocalizedValue(PerHour, Math.Round(uranium));   // к-во Урана произведённых зданиями 

			// These accumulators collect percentage bonuses: first the VIP mining bonus when VIP
			// data exists, then the loop below adds each active black-market boost. Without VIP
			// data the VIP bonus texts are not updated.
			double titaniteVipBonus = 0;
			double uraniumVipBonus = 0;
			double moneyVipBonus = 0;

			if (user.Vip.HasData)
			{
				var miningBonus = user.Vip.GetResourcesMiningBonus();
				UraniumVipBonus.Set(GetBonusString(miningBonus.Uranium, true));
				TitaniteVipBonus.Set(GetBonusString(miningBonus.Titanite, true));
				MoneyVipBonus.Set(GetBonusString(miningBonus.Money, true));
				titaniteVipBonus += miningBonus.Titanite;
				uraniumVipBonus += miningBonus.Uranium;
				moneyVipBonus += miningBonus.Money;
			}
			TotalMoneySpeed.SetLocalizedValue(PerHour, Math.Round(user.Resources.ResourcesPerHour.Money));

            var preparationFactory = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdUraniumPreparationFactory, 1);
            var bigRig = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdExtractorRig, 1);
            var metallurgicalComplex = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdMetallurgicalComplex, 1);
			
			// MiningAcceleration holds fractions, so each building bonus is multiplied by 100 to
			// become a percent; a missing building gives 0.
			var uraniumPreparationFactoryBonusPercent = preparationFactory == null ? 0 : preparationFactory.Type.BuildingInfo.GetLevelInfo(preparationFactory.Level).MiningAcceleration.Uranium * 100;
			var uraniumRigBonusPercent = (bigRig == null) ? 0 :
				bigRig.Type.BuildingInfo.GetLevelInfo(bigRig.Level).MiningAcceleration.Uranium * 100;
			var metallurgicalComplexBonusPercent = metallurgicalComplex == null
				? 0
				: metallurgicalComplex.Type.BuildingInfo.GetLevelInfo(metallurgicalComplex.Level).MiningAcceleration.Titanite * 100;
			var titaniteRigBonusPercent = bigRig == null ? 0 : bigRig.Type.BuildingInfo.GetLevelInfo(bigRig.Level).MiningAcceleration.Titanite * 100;

			UraniumRigBonus.Set(GetBonusString(uraniumRigBonusPercent, true));
			TitaniteRigBonus.Set(GetBonusString(titaniteRigBonusPercent, true));
			UraniumPreparationFactoryBonus.Set(GetBonusString(uraniumPreparationFactoryBonusPercent, true));
			MetallurgicalComplexBonus.Set(GetBonusString(metallurgicalComplexBonusPercent, true));

			string bmMoneyBonusParam, bmUraniumBonusParam, bmTitaniteBonusParam;
			// GetBoost fills each button with the shop state and price or owned bonus; the loop
			// below then overwrites the text and state with the active boost's percentage for any
			// resource that has a running boost.
			var bmMoneyBoost = GetBoost(user, ResourceTypeId.Money, out bmMoneyBonusParam);
			var bmUraniumBoost = GetBoost(user, ResourceTypeId.Uranium, out bmUraniumBonusParam);
			var bmTitaniteBoost = GetBoost(user, ResourceTypeId.Titanite, out bmTitaniteBonusParam);

            foreach (var boost in user.ConstructionData.ResourceMiningBoosts)
            {
                switch (boost.TypeId)
                {
                    case BoostTypeId.ResourcesTitanite:
                        GetBoostParameters(boost, out bmTitaniteBonusParam, ref titaniteVipBonus, out bmTitaniteBoost);
                        break;
                    case BoostTypeId.ResourcesUranium:
                        GetBoostParameters(boost, out bmUraniumBonusParam, ref uraniumVipBonus, out bmUraniumBoost);
                        break;
                    case BoostTypeId.ResourcesMoney:
                        GetBoostParameters(boost, out bmMoneyBonusParam, ref moneyVipBonus, out bmMoneyBoost);
                        break;
                }
            }

			MoneyBoost.Set(bmMoneyBonusParam);
			UraniumBoost.Set(bmUraniumBonusParam);
			TitaniteBoost.Set(bmTitaniteBonusParam);
			MoneyBoostState.Set((int)bmMoneyBoost);
			UraniumBoostState.Set((int)bmUraniumBoost);
			TitaniteBoostState.Set((int)bmTitaniteBoost);


            // When static data has no free-technology bonus, an empty Resources is used; the bonus
            // applies only after the free technologies are researched.
            var freeTechnologieMiningBonusPercent = StaticData.Current.FreeTechnologiesReseachedMiningBonusPercent ?? new Resources();
            var technologiesResearchedMiningBonusPercent = user.ConstructionData.FreeTechnologiesResearched ? freeTechnologieMiningBonusPercent.GetAny() * 100 : 0;

			var logisticCenterResourcesMiningBonusPercent = GetLogisctiCenterResourcesBonus(user);

            // Logistic bonus is a fraction while the others are percents. Example: logistic 0.1,
            // rig 20, factory 10, VIP plus boost 5, technologies 0 gives (1 + 0.1 + 0.3) * (1 +
            // 0.05) = 1.47, so 147 uranium per hour shows a clean 100.
            double miningMultiplier = (1 + logisticCenterResourcesMiningBonusPercent.Uranium + (uraniumRigBonusPercent + uraniumPreparationFactoryBonusPercent) / 100) * (1 + (uraniumVipBonus + technologiesResearchedMiningBonusPercent) / 100);
			uranium /= miningMultiplier;

			miningMultiplier = (1 + logisticCenterResourcesMiningBonusPercent.Titanite + (titaniteRigBonusPercent + metallurgicalComplexBonusPercent) / 100) * (1 + (titaniteVipBonus + technologiesResearchedMiningBonusPercent) / 100);
			titanite /= miningMultiplier;

			// Money's multiplier uses only the logistic bonus and the VIP plus boost percentage;
			// building and technology bonuses are not part of it.
			miningMultiplier = (1 + logisticCenterResourcesMiningBonusPercent.Money) * (1 + moneyVipBonus / 100);
			money /= miningMultiplier;

			var technologiesResearchedMiningBonusPercentText = GetBonusString(technologiesResearchedMiningBonusPercent, true);
			UraniumTechnologiesBonus.Set(technologiesResearchedMiningBonusPercentText);
			TitaniteTechnologiesBonus.Set(technologiesResearchedMiningBonusPercentText);

			UraniumLogisticBonus.Set(GetBonusString(logisticCenterResourcesMiningBonusPercent.Uranium * 100, true));
			TitaniteLogisticBonus.Set(GetBonusString(logisticCenterResourcesMiningBonusPercent.Titanite * 100, true));
			MoneyLogisticBonus.Set(GetBonusString(logisticCenterResourcesMiningBonusPercent.Money * 100, true));

			CleanMoneySpeed.SetLocalizedValue(PerHour, Math.Round(money));
			CleanUraniumSpeed.SetLocalizedValue(PerHour, Math.Round(uranium));
			CleanTitaniteSpeed.SetLocalizedValue(PerHour, Math.Round(titanite));
		}

		/// <summary>
		/// Formats the active boost as a positive bonus, adds its percentage to the running total
		/// used for the clean values, and marks the button as Active.
		/// </summary>
		private void GetBoostParameters(ResourceMiningBoost boost, out string bonusStr, ref double percentage, out BoostStates state)
		{
			bonusStr = GetBonusString(boost.BoostPercentage, true);
			percentage += boost.BoostPercentage;
			state = BoostStates.Active;
		}

		private void UpdateDiplomacy(Model.Base.Gameplay.UserReadContext user)
		{
			Allies.SetLocalizedValue("forms-userInfo-allies", user.KnownUsers.FilterContacts(KnownUserWrapperReadOnly.ContactsFilter.Friends).Count());
			Enemies.SetLocalizedValue("forms-userInfo-enemies", user.KnownUsers.FilterContacts(KnownUserWrapperReadOnly.ContactsFilter.Enemies).Count());
		}

		/// <summary>
		/// Localizes the value as a percentage and prefixes "+" or "-" only when the value is above
		/// 0. Example: 15 with positiveBonus false gives "-" followed by the localized 15 percent
		/// text; 0 gets no sign.
		/// </summary>
		private static string GetBonusString(double value, bool positiveBonus)
		{
			var valueText = Model.Base.Common.Localization.Localizer.Instance.Localize("forms-global-variableWithPercentage", value);

			if (value > 0) valueText = string.Format("{0}{1}", positiveBonus ? "+" : "-", valueText);

			return valueText;
		}

		/// <summary>
		/// Takes the first priced black-market item in that category whose resource boost type
		/// matches typeId. With no such item the text is empty and the state is New; with one, its
		/// id is stored for the matching click handler.
		/// </summary>
		private BoostStates GetBoost(Model.Base.Gameplay.UserReadContext user,
			Model.Base.Gameplay.Common.ResourceTypeId typeId,
			out string param)
		{
			var item =
				StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[3].
					FirstOrDefault(
						i =>
							i.HasPrice
							&& Assets.ViewModel.Base.Common.Misc.BlackMarketItemHelper.GetResourceBoostTypeId(i.ResourcesBoostData.Resources) == typeId
							&& Assets.ViewModel.Base.Common.Misc.BlackMarketItemHelper.GetResourceBoostTypeId(i.ResourcesBoostData.Resources) != null);

		    if (item == null)
            {
                param = string.Empty;
                return BoostStates.New;
            }

			var boostTypeId = BoostTypeId.None;

			switch (typeId)
			{
				case ResourceTypeId.Money:
					boostTypeId = BoostTypeId.ResourcesMoney;
					_moneyItemId = item.Id;
					break;
				case ResourceTypeId.Titanite:
					boostTypeId = BoostTypeId.ResourcesTitanite;
					_titaniteItemId = item.Id;
					break;
				case ResourceTypeId.Uranium:
					boostTypeId = BoostTypeId.ResourcesUranium;
					_uraniumItemId = item.Id;
					break;
			}

			var boostPrice = user.Shop.GetBlackMarketItemPrice(item);
			// An owned item shows the bonus of the mining boost type that matches both the boost
			// type and the item's price, or 0 percent if none matches; otherwise the button shows
			// the price to buy it.
			if (user.BlackMarket.HasItems(item))
			{
				var type = StaticData.Current.ResourceMiningBoostTypes.
                    FirstOrDefault(
                        item1 => item1.BoostTypeId == boostTypeId && boostPrice.Equals(item1.Price));
				var miningBonus = type != null ? type.Percentage : 0;
				param = string.Format("+{0}", Model.Base.Common.Localization.Localizer.Instance.Localize("forms-global-variableWithPercentage", miningBonus));
				return BoostStates.Bought;
			}
			
			param = boostPrice.ToGoldMoneyString();
			return BoostStates.New;
		}

		/// <summary>
		/// Reads the mining acceleration of the first logistics center; returns all zeros when
		/// there is none or when its level has no info. Values are fractions, which is why callers
		/// multiply by 100 for display.
		/// </summary>
		private static Resources GetLogisctiCenterResourcesBonus(Model.Base.Gameplay.UserReadContext user)
		{
            var resourcesMiningPercents = new Resources();
            var logisticCenter = user.Sector.Buildings.FirstOrDefault(b => b.TypeId == BuildingTypeId.BuildingIdLogisticsCenter);
			if (logisticCenter == null)
                return resourcesMiningPercents;
						
			BuildingLevelInfo logisticCenterLevelInfo = logisticCenter.Type.BuildingInfo.GetLevelInfo(logisticCenter.Level);
			if (logisticCenterLevelInfo != null)
                resourcesMiningPercents = logisticCenterLevelInfo.MiningAcceleration;
						
			return resourcesMiningPercents;
		}

		/// <summary>
		/// Uses the all-time ratings of AppModel.UserId and shows 0 for every rating when they are
		/// not loaded.
		/// </summary>
		protected virtual void SetRatings()
		{
			long attackCount = 0;
			long defenceCount = 0;
			long robberyCount = 0;
			long raidsCount = 0;

			var ratings = AppModel.Ratings[AppModel.UserId, RatingPeriod.AllTime];
			if (ratings != null)
			{
				attackCount = ratings.AttackerRating.Points;
				defenceCount = ratings.DefenderRating.Points;
				robberyCount = ratings.RobberRating.Points;
				raidsCount = ratings.RaidsRating.Points;
			}
			AttackRating.SetLocalizedValue("forms-userInfo-attackRating", attackCount);
			DefenceRating.SetLocalizedValue("forms-userInfo-defenceRating", defenceCount);
			RobberyRating.SetLocalizedValue("forms-userInfo-robberyRating", robberyCount);
			RaidRating.SetLocalizedValue("forms-userInfo-raidRating", raidsCount);
		}

		/// <summary>
		/// Holds the values that change with time; RefreshOnNormalized calls only this method.
		/// Amounts are truncated to int for the text while progress uses the exact ratio, e.g. 2500
		/// of 10000 gives "2500/10000" and 0.25.
		/// </summary>
		protected virtual void SetDynamicData(Model.Base.Gameplay.UserReadContext user)
		{
			var money = user.Resources.Raw.Money;
			var titan = user.Resources.Raw.Titanite;
			var uran = user.Resources.Raw.Uranium;
			var maxMoney = user.Resources.ResourcesLimit.Money;
			var maxTitan = user.Resources.ResourcesLimit.Titanite;
			var maxUran = user.Resources.ResourcesLimit.Uranium;

			Money.SetWithFormat("{0}/{1}", (int)money, (int)maxMoney);
			Titanite.SetWithFormat("{0}/{1}", (int)titan, (int)maxTitan);
			Uranium.SetWithFormat("{0}/{1}", (int)uran, (int)maxUran);
			MoneyProgress.Set((float)(money / maxMoney));
			TitaniteProgress.Set((float)(titan / maxTitan));
			UraniumProgress.Set((float)(uran / maxUran));

			// Only resources with a running boost get a new timer text; the others keep whatever
			// text they had before.
			foreach (ResourceMiningBoost boost in user.ConstructionData.ResourceMiningBoosts)
			{
				// The formatted left time is followed by a closing parenthesis.
				var timeString = string.Format("{0})", FormatHelper.GetDateTimeString(
								boost.LeftTime,
								DateFormatModes.ThreeValues));
				switch (boost.TypeId)
				{
					case BoostTypeId.ResourcesTitanite:
						TitaniteBoostTime.Set(timeString);
						break;
					case BoostTypeId.ResourcesUranium:
						UraniumBoostTime.Set(timeString);
						break;
					case BoostTypeId.ResourcesMoney:
						MoneyBoostTime.Set(timeString);
						break;
				}
			}

			// The consumption boost's remaining time is measured from the model's normalization
			// time; with no active boost the text is cleared.
			var consumptionBoost = user.ConstructionData.GetActiveConsumptionBonusBoost();
			MoneyBonusTime.Set(
                consumptionBoost != null ? 
                (FormatHelper.GetDateTimeString(
								(consumptionBoost.Until - user.Normalization.Time), DateFormatModes.ThreeValues)) :
                string.Empty);

			// VipStatusActive is set by UpdateVip, so this part runs only after a refresh found an
			// active VIP state.
			if (!VipWrapper.VipFeatureEnabled(user) || !VipStatusActive) return;
			
			var totalSeconds = (user.Vip.ActiveState.EndTime - user.Vip.ActiveState.StartTime).TotalSeconds;
			var diff = user.Vip.ActiveState.EndTime - AppModel.ServerTime.UtcNow;
			// An expired state empties the bar and clears VipStatusActive, which also stops this
			// block on later calls until UpdateVip sets the flag again.
			if (diff.TotalMilliseconds <= 0)
			{
				VipActiveProgress.Set(0);
				VipStatusActive.Set(false);
				return;
			}
			VipActiveTime.Set(FormatHelper.GetDateTimeString(diff, DateFormatModes.ThreeValues));
			// The bar shows elapsed time: a 100-second VIP with 25 seconds left gives 1 - 25 / 100
			// = 0.75.
			VipActiveProgress.Set((float)(1 - (diff.TotalSeconds / totalSeconds)));
		}

		/// <summary>
		/// Each button handler passes its resource's current state and the item id stored by
		/// GetBoost.
		/// </summary>
		public void OnTitaniteBoostClick()
		{
			OnResourceBoostClick(TitaniteBoostState, _titaniteItemId);
		}

		public void OnUranuimBoostClick()
		{
			OnResourceBoostClick(UraniumBoostState, _uraniumItemId);
		}

		public void OnMoneyBoostClick()
		{
			OnResourceBoostClick(MoneyBoostState, _moneyItemId);
		}

		/// <summary>
		/// Bought activates the owned item, New buys it, and Active does nothing.
		/// </summary>
		private void OnResourceBoostClick(int state, int itemId)
		{
			switch ((BoostStates)state)
			{
				case BoostStates.Bought:
					UseAccelerationBoost(itemId);
					break;
				case BoostStates.New:
					BuyAccelerationBoost(itemId);
					break;
			}
		}

		/// <summary>
		/// Skips when GetBoost never found an item; otherwise runs the purchase command with the UI
		/// blocked.
		/// </summary>
		private static void BuyAccelerationBoost(int id)
		{
			if (id == -1) return;
			new BuyBlackMarketItemCmd(id).BlockUi().Execute();
		}

		/// <summary>
		/// Skips when GetBoost never found an item; otherwise activates the owned item with the UI
		/// blocked.
		/// </summary>
		private static void UseAccelerationBoost(int id)
		{
			if (id == -1) return;
			var buyBoostCmd = new ActivateBlackMarketItemCmd(id);
			buyBoostCmd.BlockUi().Execute();
		}

		/// <summary>
		/// Opens avatar selection only when the app is active and the shown note belongs to the
		/// current user.
		/// </summary>
		public virtual void OnSelectAvatar()
		{
			if (AppModel.IsActive && UserNote.Id == AppModel.UserId)
				AppViewModel.Forms.Open(FormType.SelectAvatarForm, null);
		}

		public void OnChangeName()
		{
			AppViewModel.Forms.Open(FormType.ChangeNameForm, null);
		}

		public void OnGoToOnMap()
		{
			AppViewModel.MainScene.OpenMap(UserNote);
		}
        
		public void OnBuyLevelUp()
		{
			AppViewModel.Popups.Open(PopupType.PurchaseLevelUpPopup, null);
		}

		/// <summary>
		/// Active means a boost is running, Bought means the item is owned but not running, and New
		/// means it can be bought or no item was found. The values are stored as ints in the boost
		/// state properties.
		/// </summary>
		public enum BoostStates
		{
			Active,
			Bought,
			New
		}
	}
}
