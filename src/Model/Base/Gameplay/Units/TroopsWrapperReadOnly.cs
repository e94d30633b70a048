/*
 * Provides read-only calculations over one user's troops. These cover current troops and unexpired
 * losses, buffed and unbuffed attack, defence and recon power, strategy support allocation,
 * upkeep, carrying capacity, speed, resurrection percentages and troop-quest progress. Base troop
 * values are read from level 1 or the first entry of each troop type's static info. Percentage
 * bonuses come from the wrapped user's VIP, gems, inventory, effects, alliance achievements and
 * researched technologies. Loss lists are returned as clones, while GetTroopsQuestProgress writes
 * a computed count back into the quest completion it is given.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Normalization;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Users;
using Assets.ViewModel.Base.Common.Misc;


namespace Assets.Model.Base.Gameplay.Units
{
    /// <summary>
    /// Abstract base that keeps the user's troop state and answers queries about it without
    /// changing troops.
    /// </summary>
    public abstract class TroopsWrapperReadOnly
    {
        /// <summary>
        /// Source of current troops and both loss lists; taken from the user's game data in the
        /// constructor.
        /// </summary>
        protected UserTroopsData TroopsData;
        /// <summary>
        /// Read by GetTechnologiesBonus to sum per-type bonuses of researched technologies.
        /// </summary>
        protected Technologies.TechnologyCenter TechnologyCenter;
        /// <summary>
        /// Wrapper used for every bonus lookup (VIP, gems, inventory, effects, stats, experience),
        /// for the sector buildings and for the normalized current time used to expire losses.
        /// </summary>
        protected UserWrapper User;
        /// <summary>
        /// Exposed to callers only through the Factory property, typed as the read-only factory
        /// wrapper.
        /// </summary>
        protected TroopsFactoryWrapper FactoryWrapper;

        public UserEvent<Troops.Troops> OnTroopsChanged = new UserEvent<Troops.Troops>("Troops.OnTroopsChanged");

        public UserEvent OnLossesChanged = new UserEvent("Troops.OnLoosesChanged");

        /// <summary>
        /// Both the raw user and its wrapper are needed: game data and the factory wrapper are
        /// built from the raw user, and bonus lookups go through the wrapper.
        /// </summary>
        protected TroopsWrapperReadOnly(User user, UserWrapper wrapper)
        {
            TroopsData = user.GameData.TroopsData.MustBeUpdatable();
            TechnologyCenter = user.GameData.TechnologyCenter.MustBeUpdatable();

            User = wrapper;
            FactoryWrapper = new TroopsFactoryWrapper(user);
        }

        /// <summary>
        /// Only GetResourceCapacity writes to this log, to warn about troop types without level
        /// info.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        public Troops.Troops Get()
        {
            return TroopsData.Troops;
        }

        public TroopsFactoryWrapperReadOnly Factory
        {
            get { return FactoryWrapper; }
        }

        public List<TroopsLosses> RawLosses
        {
            get { return TroopsData.TroopsLosses; }
        }

        public List<TroopsLosses> RawFreeLosses
        {
            get { return TroopsData.FreeTroopsLosses; }
        }

        /// <summary>
        /// Each read builds a new filtered list of clones, so changing the result leaves the stored
        /// losses as they are.
        /// </summary>
        public List<TroopsLosses> Losses { get { return GetLosses(TroopsData.TroopsLosses); } }

        public List<TroopsLosses> FreeLosses { get { return GetLosses(TroopsData.FreeTroopsLosses); } }

        /// <summary>
        /// Keeps entries whose ExpirationDate is later than the user's normalized time and whose
        /// Losses are not empty, cloning each one; returns null both for null or empty input and
        /// when no entry passes the filter, so callers must check for null rather than for an empty
        /// list.
        /// </summary>
        List<TroopsLosses> GetLosses(List<TroopsLosses> losses)
        {
            if (losses == null || losses.Count == 0)
            {
                return null;
            }

            List<TroopsLosses> result = null;
            foreach (var loss in losses.Where(l => User.Normalization.Time < l.ExpirationDate && !l.Losses.IsEmpty))
            {
                if (result == null)
                {
                    result = new List<TroopsLosses>();
                }
                result.Add(loss.Clone());
            }

            return result;
        }

        #region attack / defender power

        /// <summary>
        /// Считает силу отряда c учетом бафов: flat-бафы, бонус от технологий и альянса и т.п.
        /// </summary>
        public double GetAttackPower(SceneObjectType troopType)
        {

            // Unbuffed level-1 attack; all bonuses below are percentages applied to it once.
            double result = GetPureAttackPower(troopType);

            double vipBonus = User.Vip.GetAttackBonus();
            double bonusFromGems = User.Gem.GetTroopsBonusAttack(troopType);
            double basePowerAttackBySetItems = User.Inventory.GetAttackPowerBonus(troopType.Id);
            double effectAttack = User.Effect.GetAttackPowerBonus();
            // Bonuses add up as percentage points rather than compounding.
            double bonuses = GetTechnologiesBonus(troopType.Id) + GetAllianceAchievementAttackBonus() +
                             vipBonus + bonusFromGems + basePowerAttackBySetItems + effectAttack;

            // With pure attack 100 and bonuses summing to 25, result becomes 100 + 25/100 × 100 =
            // 125.
            result += bonuses / 100.0 * result;

            return result;
        }

        /// <summary>
        /// Считает силу отряда c учетом бафов: flat-бафы, бонус от технологий и альянса и т.п.
        /// </summary>
        public double GetDefenderPower(SceneObjectType troopType)
        {
            // Uses the same scheme as GetAttackPower but with the average defence as the base and
            // the defence-side bonus sources.
            double result = GetPureDefenderPower(troopType);

            double vipBonus = User.Vip.GetDeffenseBonus();
            double bonusFromGems = User.Gem.GetTroopsBonusDefenceAverage(troopType);
            double basePowerDefensiveBySetItems = User.Inventory.GetDefensePowerBonus(troopType.Id);
            double effectDefender = User.Effect.GetDefensePowerBonus();
            double bonuses = GetTechnologiesBonus(troopType.Id) + GetAllianceAchievementDefenceBonus() +
                             vipBonus + bonusFromGems + basePowerDefensiveBySetItems + effectDefender;

            // With pure defence 80 and bonuses summing to 10, result becomes 80 + 0.1 × 80 = 88.
            result += bonuses / 100.0 * result;

            return result;
        }

        /// <summary>
        /// Recon power gets only the effect attack bonus: pure 50 with a 20 percent bonus gives 50
        /// + 50 × 20 / 100 = 60.
        /// </summary>
        public double GetReconPower(SceneObjectType troopType)
        {
            double result = GetPureReconPower(troopType);

            return result + result * User.Effect.GetAttackPowerBonus() / 100.0;
        }

        /// <summary>
        /// Считает силу отряда без единого бафа.
        /// </summary>
        public double GetPureAttackPower(SceneObjectType troopType)
        {
            // Always level 1 of the troop type's static info, independent of any user state.
            return troopType.TroopsInfo.GetLevelInfo(1).BattleParameters.Attack;
    }

    /// <summary>
    /// Считает силу отряда без единого бафа.
    /// </summary>
    public double GetPureDefenderPower(SceneObjectType troopType)
    {
      return troopType.TroopsInfo.GetLevelInfo(1).BattleParameters.GetAverageDefence();
    }

    public double GetPureReconPower(SceneObjectType troopType)
    {
      // The base is the defence value stored at the ForSupplyRecon area index of the level-1
      // defence table.
      return troopType.TroopsInfo.GetLevelInfo(1).BattleParameters.Defense[(int)AreaType.ForSupplyRecon].Defense;
    }

    public double GetAllianceAchievementAntigenBonus()
    {
      // Each of these three sums one field of the user's achievement bonuses; the antigen sum is
      // used by TroopsToAntigenWithBonuses.
      return this.User.Stats.GetAchievementBonusSum(bi => bi.AntigenBonus);
    }

    public double GetAllianceAchievementDefenceBonus()
    {
      return this.User.Stats.GetAchievementBonusSum(bi => bi.DefenseBonus);
    }

    public double GetAllianceAchievementAttackBonus()
    {
      return this.User.Stats.GetAchievementBonusSum(bi => bi.AttackBonus);
    }

    #endregion

    /// <summary>
    /// Adds the TroopsBonus entry for typeId from the current level of every researched technology,
    /// giving a percentage-point value used by the attack and defence formulas.
    /// </summary>
    public int GetTechnologiesBonus(int typeId)
    {
      int result = 0;

      foreach (SceneObject technology in this.TechnologyCenter.ReasearchedTechnologies)
      {
        int level = technology.Level;
        // Level 0, or a level beyond the technology's known level infos, contributes nothing
        // instead of being looked up.
        if (level == 0 || technology.Type.TechnologyInfo.LevelInfos.Length < level)
          continue;

        TechnologyLevelInfo techInfo = technology.Type.TechnologyInfo.GetLevelInfo(level);
        int bonus;
        if (techInfo.TroopsBonus != null && techInfo.TroopsBonus.TryGetValue(typeId, out bonus))
          result += bonus;
      }

      return result;
    }

    /// <summary>
    /// Returns false outright when hourly money income is below 10; otherwise it checks whether
    /// income stays above 10 after the purchases.
    /// </summary>
    public bool CheckOperationIsSafe(Dictionary<int, long> buyObjects)
    {
      double resourcePerHour = this.User.Resources.ResourcesPerHour.Money;
      if (resourcePerHour < 10.0)
        return false;

      double result = 0.0;
      foreach (System.Collections.Generic.KeyValuePair<int, long> pair in buyObjects)
      {
        int objectId = pair.Key;
        long count = pair.Value;
        // Each term is minus the level-1 money value times the count; for a type whose money value
        // is -5, buying 10 adds 50, and with income 100 the check is 100 - 50 = 50 > 10, so it
        // returns true.
        result += (-1.0 * StaticData.GetObjectType(objectId).TroopsInfo.GetLevelInfo(1).Resources.Money * (double)count);
      }

      return resourcePerHour - result > 10.0;
    }

    #region strategy support

    /// <summary>
    /// Picks the support list matching the strategy's troop kind; any other kind yields null.
    /// </summary>
    List<SupportItem> GetStrategySupportItems(SceneObjectType strategyType)
    {
      
      SupportParameters supportParameters = strategyType.TroopsInfo.SupportParameters;

      switch (strategyType.TroopsInfo.KindId)
      {
        case TroopsKindId.Attacking:
          return supportParameters.Attack;
        case TroopsKindId.Defensive:
          return supportParameters.Defense;
        case TroopsKindId.Recon:
          return supportParameters.Intelligence;
        default:
          return null;
      }
    }

    public List<SceneObjectType> GetStrategySupportTypes(SceneObjectType strategyType)
    {
      var items = this.GetStrategySupportItems(strategyType);
      if (items == null)
      {
        return null;
      }

      // Support entries whose troop type id resolves to no static object are dropped.
      return items.Select(a => StaticData.GetObjectType((int)a.TroopsTypeId))
        .Where(o => o != null).ToList();
    }

    /// <summary>
    /// Single throws unless exactly one support entry of the strategy's kind has the given troop
    /// type.
    /// </summary>
    public double GetStrategySupportBonus(SceneObjectType strategyType, TroopsTypeId troopsTypeId)
    {
      SupportParameters supportParameters = strategyType.TroopsInfo.SupportParameters;

      switch (strategyType.TroopsInfo.KindId)
      {
        case TroopsKindId.Attacking:
          return supportParameters.Attack.Single(a => a.TroopsTypeId == troopsTypeId).Bonus;
        case TroopsKindId.Defensive:
          return supportParameters.Defense.Single(a => a.TroopsTypeId == troopsTypeId).Bonus;
        case TroopsKindId.Recon:
          return supportParameters.Intelligence.Single(a => a.TroopsTypeId == troopsTypeId).Bonus;
        default:
          return 0;
      }
    }

    public double GetStrategyMaxBonus(SceneObjectType strategyType)
    {
      SupportParameters supportParameters = strategyType.TroopsInfo.SupportParameters;

      switch (strategyType.TroopsInfo.KindId)
      {
        case TroopsKindId.Attacking:
          return supportParameters.MaxAttack;
        case TroopsKindId.Defensive:
          return supportParameters.MaxDefence;
        case TroopsKindId.Recon:
          return supportParameters.MaxIntelligence;
        default:
          return 0;
      }
    }

    /// <summary>
    /// Total bonus ceiling for a stack of strategies: a per-unit maximum of 5 with count 4 gives
    /// 20.
    /// </summary>
    public double GetStrategyMaxBonus(SceneObjectType strategyType, long count)
    {
      return this.GetStrategyMaxBonus(strategyType) * count;
    }

    /// <summary>
    /// Support capacity scales linearly with the number of strategy units.
    /// </summary>
    public long GetStrategyMaxCapacity(SceneObjectType strategyType, long count)
    {
      int capacity = strategyType.TroopsInfo.SupportParameters.Capacity;
      return capacity * count;
    }

    /// <summary>
    /// Sums bonus times count for every selected type listed in the strategy's support items; with
    /// items A bonus 2 and B bonus 3 and a group {A: 10, B: 5}, the result is 20 + 15 = 35.
    /// </summary>
    public double GetStrategyCurrentBonus(SceneObjectType strategyType, Dictionary<int, long> existingSupportGroup)
    {
      double result = 0;

      List<SupportItem> supportItems = this.GetStrategySupportItems(strategyType);

      foreach (var item in supportItems)
      {
        foreach (var group in existingSupportGroup)
        {
          if ((int) item.TroopsTypeId == group.Key)
          {
            result += item.Bonus * group.Value;
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Greedily fills the strategy's capacity (capacity × strategyCount) with selected troops,
    /// highest-bonus support type first; strategyType must be of a kind for which
    /// GetStrategySupportItems returns a list.
    /// </summary>
    public Dictionary<int, long> GetStrategyExistingSupportGroup(SceneObjectType strategyType, Dictionary<int, long> selectedTroops, long strategyCount)
    {
      long allocated = 0;
      var result = new Dictionary<int, long>();

      var supportItems = this.GetStrategySupportItems(strategyType);
      long max = strategyType.TroopsInfo.SupportParameters.Capacity * strategyCount;
      foreach (var item in supportItems.OrderByDescending(i => i.Bonus))
      {
        long currentTroops;

        if (!selectedTroops.TryGetValue((int)item.TroopsTypeId, out currentTroops))
        {
          continue;
        }

        // Takes all troops of the type while they fit, otherwise only the remaining room: with max
        // 20, A (bonus 3) selected 15 and B (bonus 2) selected 10, A gets 15 and B gets 5, after
        // which the loop stops.
        var allocatedForThisType = allocated + currentTroops <= max ? currentTroops : max - allocated;
        allocated += allocatedForThisType;

        result.Add((int)item.TroopsTypeId, allocatedForThisType);

        if (allocated == max)
        {
          break;
        }
      }

      return result;
    }

    #endregion

    public double GetTroopsConsumption(Troops.Troops troops)
    {
      var resourcePerHour = NEventBase.CalculateTroopsResources(UserReadContext.Current, troops);
      // The money value is negated and rounded to two decimals, so for example -12.345 is returned
      // as 12.35 (banker's rounding to even may apply at exact midpoints).
      return -System.Math.Round(resourcePerHour.Money, 2);
    }

    // Возвращает емкость относительно нашего отряда
    public double GetResourceCapacity(Troops.Troops troops)
    {
      double result = 0.0;

      foreach (var pair in troops.CountByType)
      {
        var curType = StaticData.GetObjectType(pair.Key);
        var count = pair.Value;

        // Types with missing or empty level infos are logged and skipped rather than stopping the
        // sum.
        if (curType.TroopsInfo == null || curType.TroopsInfo.LevelInfos == null ||
            curType.TroopsInfo.LevelInfos.Length == 0)
        {
          Log.WarnFormat("Troop type (id = {0}) has wrong parameters!", pair.Key);
        }
        else
        {
          result += curType.TroopsInfo.GetLevelInfo(1).ResourcesCapacity * count;
        }
      }

      // For a raw capacity of 1000 and a VIP bonus of 15, the total is 1000 + 150 = 1150.
      var vipBonus = this.User.Vip.GetCapacityBonus() / 100.0 * result;
      return result + vipBonus;
    }

    /// <summary>
    /// The chosen VIP bonus lowers the base value by that percentage: speed 10 with bonus 20 gives
    /// 10 - 2 = 8.
    /// </summary>
    public double GetTroopSpeed(SceneObjectType sot, bool needRaidBonus)
    {
      double speed = sot.TroopsInfo.LevelInfos[0].Speed;
      // When needRaidBonus is true the raid bonus is used and otherwise the plain speed bonus.
      var vipBonus = needRaidBonus ? User.Vip.GetRaidSpeedBonus() : User.Vip.GetSpeedBonus();

      return speed - speed * vipBonus / 100;
    }

    public double GetPureSpeed(SceneObjectType sot)
    {
      return sot.TroopsInfo.LevelInfos[0].Speed;
    }

    /// <summary>
    /// Adds Capacity() of each unexpired loss entry from both lists; a null list (nothing
    /// unexpired) contributes zero.
    /// </summary>
    public long GetTotalTroopsLossesCount()
    {
      var result = 0L;

      // Each read of Losses or FreeLosses builds a new cloned list.
      if (this.Losses != null)
      {
        foreach (var loss in this.Losses)
        {
          result += loss.Losses.Capacity();
        }
      }

      if (this.FreeLosses != null)
      {
        foreach (var loss in this.FreeLosses)
        {
          result += loss.Losses.Capacity();
        }
      }

      return result;
    }

    public double GetFreeRessurectionPercentAttack()
    {
        var basesList = this.User.Sector.Buildings;
        // Looks at the first building with TypeId 152; without it, or without level info for its
        // level, the percentage is 0.
        var slaveCenter = basesList.FirstOrDefault(b => b.TypeId == 152);
        if (slaveCenter == null)
            return 0;

        var levelInfo = slaveCenter.Type.BuildingInfo.GetLevelInfo(slaveCenter.Level);
        if (levelInfo == null)
            return 0;

        return (!levelInfo.FreeLossesResurrectionPercentAttack.HasValue)
            ? 0
            : levelInfo.FreeLossesResurrectionPercentAttack.Value;
    }

    public double GetFreeRessurectionPercentDefense()
    {
        var basesList = this.User.Sector.Buildings;
        var slaveCenter = basesList.FirstOrDefault(b => b.TypeId == 152);
        if (slaveCenter == null)
            return 0;

        var levelInfo = slaveCenter.Type.BuildingInfo.GetLevelInfo(slaveCenter.Level);
        if (levelInfo == null)
            return 0;

        return (!levelInfo.FreeLossesResurrectionPercentDefence.HasValue)
            ? 0
            : levelInfo.FreeLossesResurrectionPercentDefence.Value;
    }

    /// <summary>
    /// Same lookup as the two methods above, choosing the attack or the defence percentage by
    /// forAttack; a missing value gives 0.
    /// </summary>
    public double GetFreeRessurectionPercent(bool forAttack = true)
    {
        var slaveCenter = this.User.Sector.Buildings.FirstOrDefault(b => b.TypeId == 152);
        if (slaveCenter == null)
            return 0;

        var levelInfo = slaveCenter.Type.BuildingInfo.GetLevelInfo(slaveCenter.Level);
        if (levelInfo == null)
            return 0;

        var resurrectionPercent = (!forAttack)
            ? levelInfo.FreeLossesResurrectionPercentDefence
            : levelInfo.FreeLossesResurrectionPercentAttack;
        return (!resurrectionPercent.HasValue)
            ? 0
            : resurrectionPercent.Value;
    }

    /// <summary>
    /// Each group and its "2" variant share a level; any other group throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public int GetRequiredLevelForMutation(TroopsGroupId groupId)
    {
      switch (groupId)
      {
        case TroopsGroupId.Infantry:
        case TroopsGroupId.Infantry2:
          return 2;
        case TroopsGroupId.Armoured:
        case TroopsGroupId.Armoured2:
          return 3;
        case TroopsGroupId.Artillery:
        case TroopsGroupId.Artillery2:
          return 4;
        case TroopsGroupId.Aerospace:
        case TroopsGroupId.Aerospace2:
          return 5;
        default:
          throw new System.ArgumentOutOfRangeException("groupId");
      }
    }

    /// <summary>
    /// Получает количество юнитов выбранных для атаки по их типам.
    /// </summary>
    public int GetTroopsAmount(Dictionary<int, long> troops)
    {
      // Each count is cast to int before summing; a null dictionary gives 0.
      return
        troops == null
          ? 0
          : troops.Sum(troop => (int) troop.Value);
    }

    /// <summary>
    /// Fills progress (0 to 1), a description and optionally the seconds left for a troops quest;
    /// all outputs keep their defaults when the completion has no troops part.
    /// </summary>
    public void GetTroopsQuestProgress(QuestCompletion completion, out float progress, out string description, out double? totalLeftSeconds)
    {
      progress = 0;
      description = string.Empty;
      totalLeftSeconds = null;

      if (completion.ByTroops == null)
        return;

      var troopsCompletion = completion.ByTroops;
      // A required count above 1 measures owned troops, while a count of 1 or less follows the
      // matching factory order instead.
      if (troopsCompletion.CountRequired > 1)
      {
        // A negative CountBuilt means the count is not yet known; it is computed from current
        // troops and stored back into the completion, so later calls reuse it.
        if (troopsCompletion.CountBuilt < 0)
        {
          if (troopsCompletion.StrictTypeMatch)
          {
            troopsCompletion.CountBuilt = this.TroopsData.Troops.Get(troopsCompletion.TroopsTypeId);
          }
          else
          {
            // Non-strict matching adds the regular and gold versions of the type together.
            troopsCompletion.CountBuilt = this.TroopsData.Troops.Get(troopsCompletion.TroopsTypeId.ToRegular()) +
                                          this.TroopsData.Troops.Get(troopsCompletion.TroopsTypeId.ToGold());
          }
        }

        // With 3 built of 10 required, progress is 0.3.
        progress = troopsCompletion.CountBuilt/(float) troopsCompletion.CountRequired;

        description = Localizer.Instance.Localize("forms-quests-progressFormat", troopsCompletion.CountBuilt, troopsCompletion.CountRequired);
      }
      else
      {
        // Without a matching factory order all outputs stay at their defaults.
        var order = this.GetRequiredOrder(completion);
        if (order == null)
          return;

        // The order's progress is a percentage, so 40 becomes 0.4.
        if (order.ConstructionInfo.Progress.HasValue)
          progress = order.ConstructionInfo.Progress.Value/100F;

        if (!order.ConstructionInfo.LeftTime.HasValue)
        {
          return;
        }

        var timeLeft = order.ConstructionInfo.LeftTime.Value;
        // One second or less remaining gives an empty description, but totalLeftSeconds is still
        // set.
        description = timeLeft.TotalSeconds <= 1
          ? string.Empty
          : FormatHelper.GetDateTimeString(
            timeLeft,
            DateFormatModes.Full);

        totalLeftSeconds = order.ConstructionInfo.LeftTime.Value.TotalSeconds;
      }
    }

    /// <summary>
    /// Returns the first factory order whose TypeId equals the quest's troop type, or null when
    /// there is no troops part or no such order.
    /// </summary>
    public TroopsOrder GetRequiredOrder(QuestCompletion completion)
    {
      if (completion == null || completion.ByTroops == null)
      {
        return null;
      }

      return this.Factory.Orders.FirstOrDefault(troop => troop.TypeId == (int)completion.ByTroops.TroopsTypeId);
    }

    public double TroopsToAntigenWithBonuses(int typeId, long count)
    {
        // The alliance bonus is a percentage turned into a fraction, while the experience bonus is
        // subtracted as it stands.
        var allianceBonus = this.GetAllianceAchievementAntigenBonus() *0.01;
        var experienceBonus = this.User.Experience.GetMutationBonus();
				
		var sot = StaticData.GetObjectType(typeId);
		double actCount = sot.TroopsInfo.LevelInfos[0].Antigen;
        // With antigen 2 per unit, an alliance bonus of 10 (0.1), an experience bonus of 0.05 and
        // count 100, the result is floor(2 × 0.85 × 100) = 170.
        actCount = System.Math.Floor(actCount  * 
                    (1 - allianceBonus - experienceBonus)
                        * count);
        return actCount;
    }
  }
}
