/*
 * Turns one stored battle-result message into replay data for a battle view. CreateBattleData is
 * the entry point. It reads the message chosen by the static MessageId and fills one config per
 * troop type on each side, holding initial counts and losses. It then sorts and trims both lists
 * and pairs each unit of the smaller side with a share of the larger side to form sub-battles. It
 * then chooses a total, simple or no fatality finish, which sets how each unit's losses are split
 * into half-round steps. The remaining public methods close popups, log report analytics through
 * the shared MessageId and leave for the main scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Battle;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Base.Forms.MailForm;
using Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls
{
	public partial class BattleContext : SimpleContext
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Raised by OnReplay after all popups are closed.
		/// </summary>
		public event Action OnPlay;

		/// <summary>
		/// Raised by GoToMainScene; the user's notifications are cleared only when this event has a
		/// handler.
		/// </summary>
		public event Action OnBackToMainSceneEvent;

		/// <summary>
		/// One troop type in the replay: Id is its static type key, Health its starting count,
		/// Loses its lost count, and RoundsLoses the losses shown at each half-round step.
		/// </summary>
		public class BattleUnitConfig
		{
			public int Id;
			public long Health;
			public long Loses;
			public int HalfRounds;
		    public bool Fatality;
			public readonly List<long> RoundsLoses = new List<long>();
		}

		/// <summary>
		/// One paired fight: one unit of the smaller side against one or more units of the larger
		/// side, as built by SpreadUnits.
		/// </summary>
		public class SubBattleConfig
		{
			public readonly List<BattleUnitConfig> AttackerConfigs = new List<BattleUnitConfig>();
			public readonly List<BattleUnitConfig> DefenderConfigs = new List<BattleUnitConfig>();
		}

		public readonly StringProperty LeftAliveTroops = new StringProperty();
		public readonly StringProperty LeftTotalTroops = new StringProperty();
		
		public readonly StringProperty RightAliveTroops = new StringProperty();
		public readonly StringProperty RightTotalTroops = new StringProperty();

		public readonly StringProperty LoadingString = new StringProperty();

		/// <summary>
		/// Filled from the left side's troops, while DefenderConfigs is filled from the right
		/// side's; CreateBattleData replaces both lists on every call.
		/// </summary>
		public List<BattleUnitConfig> AttackerConfigs;
		public List<BattleUnitConfig> DefenderConfigs;

		/// <summary>
		/// Set by the first ToMainScene call so that later calls do nothing; no code in this class
		/// clears it.
		/// </summary>
		private bool _exitAlreadyClicked;
		/// <summary>
		/// Set by LogFinishBattle and cleared by LogStartBattle; GoToMainScene logs a cancel only
		/// while this is false.
		/// </summary>
		private bool _isFinished;

		public long LeftInitCount { get; private set; }
		public long RightInitCount { get; private set; }

		public long LeftAliveCount { get; private set; }
		public long RightAliveCount { get; private set; }

		public int MaxUnitsPerSide { get; private set; }
		public int MaxUnitPerEnemy { get; private set; }
		public int MaxHalfRounds { get; private set; }

		public int TotalFatalityEnemiesMinCount { get; private set; }

        private int _simpleFatalityChange;

        /// <summary>
        /// Percent chance checked by IsBeginingFatality; values outside 0..100 are ignored and the
        /// previous value is kept, which starts at 0.
        /// </summary>
        public int SimpleFatalityChance
        {
            get
            {
                return _simpleFatalityChange;
            }
            set
            {
                if (value > 100 || value < 0)
                    return;
                _simpleFatalityChange = value;
            }
        }

        private float _simpleFatalityFactor;

        /// <summary>
        /// Share of a losing unit's losses moved into one final fatality step; values outside 0..1
        /// are ignored and the previous value is kept.
        /// </summary>
        public float SimpleFatalityFactor
        {
            get
            {
                return _simpleFatalityFactor;
            }
            set
            {
                if (value > 1 || value < 0)
                    return;
                _simpleFatalityFactor = value;
            }
        }
		
		public readonly FloatProperty Progress = new FloatProperty();
		public readonly BoolProperty IsVictory = new BoolProperty();

	    public bool IsFirstBattle { get; private set; }

		public bool SimpleFatality { get; private set; }
		public bool TotalFatality { get; private set; }

	    public bool AttackersFatality { get; private set; }

		public bool YouIsAttacker { get; private set; }

		public bool IsLoseless { get; private set; }

		public List<SubBattleConfig> SubBattles { get; private set; }

		public readonly NoteContext LeftUser = new NoteContext();
		public readonly NoteContext RightUser = new NoteContext();

		public AdvisersReportHelper.Notes RightNote;

		/// <summary>
		/// Static, so every instance reads the same message; it must be assigned before
		/// CreateBattleData, and the analytics calls also use it.
		/// </summary>
		public static long MessageId;

		public static Action OnCloseAction;

		/// <summary>
		/// With the defaults, each side keeps at most 7 types, and each unit spreads its losses
		/// over 3 half-rounds per enemy. A battle is a total fatality when the winner has one type
		/// against at least 3 enemy types.
		/// </summary>
		public void CreateBattleData(int maxUnitsPerSide = 7, int maxUnitsPerUnit = 3, int maxHalfRounds = 6, int totalFatalityEnemiesMinCount = 3, int simpleFatalityChance = 10, float simpleFatalityFactor = 0.5f)
		{
			MaxUnitsPerSide = maxUnitsPerSide;
			MaxUnitPerEnemy = maxUnitsPerUnit;
			MaxHalfRounds = maxHalfRounds;
			TotalFatalityEnemiesMinCount = totalFatalityEnemiesMinCount;
            SimpleFatalityChance = simpleFatalityChance;
            SimpleFatalityFactor = simpleFatalityFactor;

			// Reset before any early return, so an inactive model or a missing message leaves
			// empty lists rather than the previous battle's lists.
			AttackerConfigs = new List<BattleUnitConfig>();
			DefenderConfigs = new List<BattleUnitConfig>();

			if (!AppModel.IsActive)
				return;

			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				var message = user.Messages.Repository.GetMessage(MessageId);

				if (message == null)
				    return;

                var br = message.Body.BattleResult;

                // The first battle is shown by an attacker id equal to the negated current user
                // id.
                IsFirstBattle = (br.AttackerUserId == -AppModel.UserId);

                YouIsAttacker = (br.AttackerUserId == user.Id);
                // The user wins either by attacking and the attacker winning, or by defending and
                // the attacker losing.
                IsVictory.Set(br.AttackerWon == YouIsAttacker);

                var attackerNotes = AdvisersReportHelper.GetAttackerNotes(user, message);
                var defenderNotes = AdvisersReportHelper.GetDefenderNotes(user, message);

                BattleResultContext.UpdateNote(LeftUser, YouIsAttacker ? attackerNotes : defenderNotes);
                BattleResultContext.UpdateNote(RightUser, YouIsAttacker ? defenderNotes : attackerNotes);

				RightNote = AdvisersReportHelper.GetNotes(message);

                // Left is always the viewing user's side and right the opponent's, whichever of
                // them attacked.
                var leftInit = FilterTroops(YouIsAttacker ? br.TroopsInitial : br.OpponentTroopsInitial);
                var rightInit = FilterTroops(YouIsAttacker ? br.OpponentTroopsInitial : br.TroopsInitial);

                var leftLosses = FilterTroops(YouIsAttacker ? br.TroopsLosses : br.OpponentTroopsLosses);
                var rightLosses = FilterTroops(YouIsAttacker ? br.OpponentTroopsLosses : br.TroopsLosses);

                // Counts use the unfiltered troop lists, so robots and non-troop entries are
                // included here but not in the configs.
                LeftInitCount = br.TroopsInitial.Capacity();

                RightInitCount = br.OpponentTroopsInitial == null ? 0 : br.OpponentTroopsInitial.Capacity();

                LeftAliveCount = LeftInitCount - br.TroopsLosses.Capacity();

                RightAliveCount = (br.OpponentTroopsLosses == null || br.OpponentTroopsInitial == null) ? 0 : RightInitCount - br.OpponentTroopsLosses.Capacity();

				// A count of zero or less is shown as "??".
				LeftTotalTroops.Set(LeftInitCount <= 0 ? "??" : LeftInitCount.ToString());
				RightTotalTroops.Set(RightInitCount <= 0 ? "??" : RightInitCount.ToString());

				// The alive labels start at the total text; the view is left to count them down.
				LeftAliveTroops.Set(LeftTotalTroops);
				RightAliveTroops.Set(RightTotalTroops);
                
                IsLoseless = br.TroopsLosses.IsEmpty;

                SetTroopsCountList(leftInit, AttackerConfigs);
                SetTroopsCountList(rightInit, DefenderConfigs);
                
                // The losses pass runs after the initial counts, so it updates existing configs
                // and only adds types that appear in losses alone.
                SetTroopsCountList(leftLosses, AttackerConfigs, true);
                SetTroopsCountList(rightLosses, DefenderConfigs, true);

				// TroopsComparer puts support units first, then the strongest; the trimming below
				// therefore keeps the top entries.
				AttackerConfigs.Sort(TroopsComparer);
				DefenderConfigs.Sort(TroopsComparer);

                // Trims each side to MaxUnitsPerSide and to MaxUnitPerEnemy per opposing unit. The
                // defender cap uses the already-trimmed attacker count. Example: 10 attacker types
                // and 2 defender types give attackers min(10, 7, 3×2) = 6 and defenders min(2, 7,
                // 3×6) = 2.
                AttackerConfigs = AttackerConfigs.GetRange(0, Math.Min(Math.Min(AttackerConfigs.Count, MaxUnitsPerSide), MaxUnitPerEnemy * DefenderConfigs.Count));
                DefenderConfigs = DefenderConfigs.GetRange(0, Math.Min(Math.Min(DefenderConfigs.Count, MaxUnitsPerSide), MaxUnitPerEnemy * AttackerConfigs.Count));

                int maxSide = Math.Max(AttackerConfigs.Count, DefenderConfigs.Count);
			    int minSide = Math.Min(AttackerConfigs.Count, DefenderConfigs.Count);

			    // Without a unit on both sides there is nothing to replay, so the view leaves at
			    // once and SubBattles is not built.
			    if (minSide == 0)
			    {
			        OnBackToMainScene();
			        return;
			    }

                // One sub-battle is made per unit of the smaller side.
                var subBattlesCountList = GetSubbattlesCountsList(maxSide, minSide);

				SubBattles = SpreadUnits(minSide, subBattlesCountList, AttackerConfigs, DefenderConfigs);

				TotalFatality = IsTotalFatality(br);

				// Total fatality takes precedence, and the simple one is only tested when the
				// total one does not apply.
				SimpleFatality = !TotalFatality && IsBeginingFatality(message);

				// A total fatality replaces the per-round split: each unit then gets a single
				// half-round holding all its losses.
				if (TotalFatality)
				{
					SetTotalFatality(br);
				}
				else
				{
					if (SimpleFatality)
					    SetSimpleFatality(br);

					CalculateRounds(SubBattles);
					CalculateHealth(SubBattles);
				}
			}
		}

		/// <summary>
		/// IsVictory is from the user's side, so it selects which raw troop list belongs to the
		/// winner. A null initial list falls back to that side's loss list, and if both are null an
		/// error is logged and false is returned.
		/// </summary>
		private bool IsTotalFatality(BattleResult br)
		{
			var winnerTroops = IsVictory ? br.TroopsInitial : br.OpponentTroopsInitial;
			var losserTroops = IsVictory ? br.OpponentTroopsInitial : br.TroopsInitial;

			if (winnerTroops == null)
                winnerTroops = IsVictory ? br.TroopsLosses : br.OpponentTroopsLosses;

            if (winnerTroops == null)
            {
                Log.Error("Winner troops is null");
                return false;
            }

            if (losserTroops == null)
                losserTroops = IsVictory ? br.OpponentTroopsLosses : br.TroopsLosses;

            if (losserTroops == null)
            {
                Log.Error("Looser troops is null");
                return false;
            }

			// Counts raw troop types before filtering. Example: a winner with 1 type against a
			// loser with 4 types meets the default minimum of 3.
			return winnerTroops.CountByType.Count == 1 && losserTroops.CountByType.Count >= TotalFatalityEnemiesMinCount;
		}

        /// <summary>
        /// Keeps only entries whose static type is a troop and not a robot. A null input returns
        /// null rather than an empty sequence.
        /// </summary>
        /// <summary>
        /// Adds a config per troop type not yet listed; the counts become its Health, or with
        /// losses its Loses. A type seen only in the losses gets Health equal to its losses.
        /// </summary>
        private static void SetTroopsCountList(IEnumerable<KeyValuePair<int, long>> troops, List<BattleUnitConfig> configs, bool losses = false)
        {
            if (troops == null)
                return;

            foreach (var pair in troops)
            {
                var config = configs.FirstOrDefault(c => c.Id == pair.Key);
                if (config == null)
                {
                    config = new BattleUnitConfig { Id = pair.Key };
                    configs.Add(config);
                }

                if (losses)
                {
                    config.Loses = pair.Value;
                    // The larger value is kept so that losses above the initial count still make
                    // Health equal Loses, which WillKilled reads as fully lost. Example: Health 50
                    // and losses 60 become Health 60 and Loses 60.
                    config.Health = Math.Max(config.Health, pair.Value);
                }
                else
                {
                    config.Health = pair.Value;
                }
            }
        }

        /// <summary>
        /// The Where is deferred, so the static-data lookups run when SetTroopsCountList enumerates
        /// the result.
        /// </summary>
        private IEnumerable<KeyValuePair<int, long>> FilterTroops(Troops troops)
        {
            if (troops == null)
                return null;

            return troops.CountByType.Where(pair =>
            {
                var curUnitType = StaticData.GetObjectType(pair.Key);

                if (curUnitType == null || !curUnitType.IsTroop)
                    return false;

                var isRobot = curUnitType.TroopsInfo.GroupId == TroopsGroupId.Robots;

                return !isRobot;
            });
        }

	    /// <summary>
	    /// A support unit, meaning one with SupportParameters, sorts before a non-support one.
	    /// Otherwise units are ordered by descending Health times force value, and equal force
	    /// returns 0.
	    /// </summary>
	    private int TroopsComparer(BattleUnitConfig firstUnitConfig, BattleUnitConfig secondUnitConfig)
	    {
	        var leftUnitType = StaticData.GetObjectType(firstUnitConfig.Id);
	        var rightUnitType = StaticData.GetObjectType(secondUnitConfig.Id);

            var leftUnitIsSupport = leftUnitType.TroopsInfo.SupportParameters != null;
            var rightUnitIsSupport = rightUnitType.TroopsInfo.SupportParameters != null;

	        if (leftUnitIsSupport && !rightUnitIsSupport)
	        {
	            return -1;
	        }

	        if (!leftUnitIsSupport && rightUnitIsSupport)
	        {
	            return 1;
	        }

            // Example: 100 units with force 5 give 500, and 40 units with force 20 give 800, so
            // the second unit sorts first.
            var leftForce = firstUnitConfig.Health * getForceValueFromUnit(leftUnitType);
            var rightForce = secondUnitConfig.Health * getForceValueFromUnit(rightUnitType);

	        if (leftForce > rightForce)
	        {
	            return -1;
	        }
	        if (leftForce < rightForce)
	        {
	            return 1;
	        }

            return 0;
	    }

        /// <summary>
        /// Reads level-1 battle parameters: recon units use the Defense entry at index 3 and all
        /// others use Attack, truncated to int.
        /// </summary>
        private int getForceValueFromUnit(SceneObjectType type)
        {
            TroopsLevelInfo levelInfo = type.TroopsInfo.GetLevelInfo<TroopsLevelInfo>(1);
            int forceValue;
            if (type.TroopsInfo.KindId == TroopsKindId.Recon)
            {
                forceValue = (int)levelInfo.BattleParameters.Defense[3].Defense;
            }
            else
            {
                forceValue = (int) (levelInfo.BattleParameters.Attack );
            }
            return forceValue;
        }

	    /// <summary>
	    /// AttackersFatality records which side won. CalculateTroopDamageList adds the fatality
	    /// step to the losing side's units, while the winning side's middle unit is flagged here.
	    /// </summary>
	    private void SetSimpleFatality(BattleResult br)
	    {
			AttackersFatality = br.AttackerWon;
            var fatalityArmy = br.AttackerWon ? AttackerConfigs : DefenderConfigs;
            // This is the middle index, rounded down: 4 configs give index 1 and 5 give index 2.
            // The list cannot be empty because CreateBattleData returns early when either side is
            // empty.
            var remainingMainUnit = fatalityArmy[(fatalityArmy.Count - 1) / 2];
            remainingMainUnit.Fatality = true;
		}

		private void SetTotalFatality(BattleResult br)
		{
			// Each unit gets one half-round holding all its losses; the two lists hold different
			// objects, so Union visits each unit once.
			foreach (var u in AttackerConfigs.Union(DefenderConfigs))
			{
				u.HalfRounds = 1;
				u.RoundsLoses.Add(u.Loses);
			}

            var fatalityArmy = br.AttackerWon ? AttackerConfigs : DefenderConfigs;
		    // The winner's first unit, which is first after sorting, carries the fatality.
		    fatalityArmy[0].Fatality = true;
		}

		private void CalculateHealth(List<SubBattleConfig> subBattles)
		{
			foreach (var sb in subBattles)
			{
				foreach (var cfg in sb.AttackerConfigs)
					CalculateTroopDamageList(cfg, false, sb.DefenderConfigs);

				foreach (var cfg in sb.DefenderConfigs)
					CalculateTroopDamageList(cfg, true, sb.AttackerConfigs);
			}
		}

		/// <summary>
		/// Fills RoundsLoses with an even split of the unit's losses over the half-rounds, plus a
		/// final fatality step when one applies.
		/// </summary>
		private void CalculateTroopDamageList(BattleUnitConfig unit, bool isDefender, List<BattleUnitConfig> enemyConfigs)
		{
			// With MaxHalfRounds 6, a unit facing 2 enemies gets 2 × 6 / 2 = 6 half-rounds.
			var halfRounds = enemyConfigs.Count * MaxHalfRounds / 2;

			if (!isDefender && !WillKilled(unit))
			{
				// A surviving attacker loses one half-round for each enemy in its sub-battle that
				// is fully killed.
				halfRounds -= enemyConfigs.Count(config => config.Loses == config.Health);
			}

			// True only for units on the losing side of a simple fatality: defenders when
			// attackers won, attackers otherwise.
			var fatality = AttackersFatality == isDefender && SimpleFatality;
			var fatalityDamage = !fatality ? 0 : (long)(unit.Loses * SimpleFatalityFactor);
			// The loss left after the fatality share is divided evenly, and the remainder is added
			// to the last steps. Example: 20 losses over 6 steps give 3,3,3,3,4,4. With factor
			// 0.5, 10 is set aside and the other 10 give 1,1,2,2,2,2, then a step of 10 is added.
			var loseCount = (unit.Loses - fatalityDamage) / halfRounds;
			var loseExtra = (unit.Loses - fatalityDamage) % halfRounds;

			for (var i = 0; i < halfRounds; i++)
			{
				var damage = loseCount + ((halfRounds - loseExtra) > i ? 0 : 1);
				unit.RoundsLoses.Add(damage);
			}

			if (fatality)
				unit.RoundsLoses.Add(fatalityDamage);
		}

		/// <summary>
		/// Spreads maxSide units round-robin over battlesCount slots. Example: 7 units over 3
		/// sub-battles give 3 passes and counts [3,2,2].
		/// </summary>
		private static List<int> GetSubbattlesCountsList(int maxSide, int battlesCount)
		{
			var unitsInBattles = new List<int>();
			var rounds = maxSide / battlesCount + (maxSide % battlesCount > 0 ? 1 : 0);

			for (var i = 0; i < rounds; i++)
			{
				for (var j = 0; j < battlesCount; j++)
				{
					// The shared counter stops the last pass once every unit has been placed.
					if (--maxSide >= 0)
					{
						if (unitsInBattles.Count <= j)
						{
							unitsInBattles.Add(0);
						}

						unitsInBattles[j]++;
					}
				}
			}

			return unitsInBattles;
		}

		/// <summary>
		/// Each sub-battle takes the next countsList[i] units of the larger side, in sorted order,
		/// and the i-th unit of the smaller side. When the sides are equal, the defenders count as
		/// the larger side.
		/// </summary>
		private static List<SubBattleConfig> SpreadUnits(int battlesCount, List<int> countsList, List<BattleUnitConfig> attacker, List<BattleUnitConfig> defender)
		{
			var unit = 0;
			var invert = attacker.Count > defender.Count;
			var bigOne = invert ? attacker : defender;
			var smallOne = invert ? defender : attacker;
			var subBattles = new List<SubBattleConfig>();

			for (var i = 0; i < battlesCount; i++)
			{
				var subBattle = new SubBattleConfig();
				subBattles.Add(subBattle);

				var bigOneConfigs = invert ? subBattle.AttackerConfigs : subBattle.DefenderConfigs;
				var smallOneConfigs = invert ? subBattle.DefenderConfigs : subBattle.AttackerConfigs;

				for (var j = 0; j < countsList[i]; j++)
				{
					bigOneConfigs.Add(bigOne[unit]);
					unit++;
				}

				smallOneConfigs.Add(smallOne[i]);
			}

			return subBattles;
		}

		/// <summary>
		/// Sets display lengths for each sub-battle. A killed defender gets one half-round fewer
		/// than MaxHalfRounds. Attackers get the full count only if some defender in that
		/// sub-battle survives. With 6: 5 or 6.
		/// </summary>
		private void CalculateRounds(List<SubBattleConfig> subBattles)
		{
			foreach (var sb in subBattles)
			{
				var firstDefenderCanWin = sb.DefenderConfigs.FirstOrDefault(config => !WillKilled(config)) != null;

				foreach (var cfg in sb.DefenderConfigs)
				{
					cfg.HalfRounds = WillKilled(cfg) ? MaxHalfRounds - 1 : MaxHalfRounds;
				}

				foreach (var cfg in sb.AttackerConfigs)
				{
					cfg.HalfRounds = firstDefenderCanWin ? MaxHalfRounds : MaxHalfRounds - 1;
				}
			}
		}

		/// <summary>
		/// A unit counts as fully lost when its losses equal its Health.
		/// </summary>
		private bool WillKilled(BattleUnitConfig config)
		{
			return config.Health == config.Loses;
		}

		public void OnReplay()
		{
			AppViewModel.Popups.CloseAllPopups();

			if (OnPlay != null)
				OnPlay();
		}

		/// <summary>
		/// Adds a hospital form query to AutoFirstOpenContext.RequiredFormTypes, then leaves
		/// through GoToMainScene.
		/// </summary>
		public void OnHospital()
		{
            AppViewModel.Popups.CloseAllPopups();
            AutoFirstOpenContext.RequiredFormTypes.Add(new AutoFirstOpenContext.FormQuery(FormType.HospitalForm));

			GoToMainScene();
		}

		/// <summary>
		/// OnCloseAction is static, so it runs for whichever instance leaves.
		/// </summary>
		public void OnBackToMainScene()
		{
			if (OnCloseAction != null)
				OnCloseAction();

		    GoToMainScene();
		}

		public void LogStartBattle()
		{
			_isFinished = false;
			AppModel.Analytics.TryLogBattleReportAction(MessageId, LogBattleAction.Opening);		
		}

		public void LogFinishBattle()
		{
			_isFinished = true;			
			AppModel.Analytics.TryLogBattleReportAction(MessageId, LogBattleAction.Finish);			
		}

		/// <summary>
		/// Switches scenes at most once per instance.
		/// </summary>
		public void ToMainScene()
		{
			if (_exitAlreadyClicked)
				return;

			AppViewModel.SwitchToScene(SceneId.MainSync);
			_exitAlreadyClicked = true;

		}

		/// <summary>
		/// Gives a repeatable result per message, so replaying the same report always makes the
		/// same choice. A negative sum keeps its sign under C# %, and the result is then below any
		/// chance of 0 or more.
		/// </summary>
		public bool IsBeginingFatality(Message msg)
		{
            var br = msg.Body.BattleResult;
            var second = msg.Body.BattleResult.Time.Second;
            return (second + br.DefenderUserId + br.AttackerUserId + 11) % 100 < SimpleFatalityChance;
		}

        public void GoToOnMap()
        {
            AppViewModel.Popups.CloseAllPopups();

            // Prefers the opponent user's map position, then the location's; with neither, the
            // method returns without asking.
            var place = RightNote.UserNote == null ? (RightNote.LocationNote == null ? null : RightNote.LocationNote.MapPos) : RightNote.UserNote.MapPos;

            if (place == null)
                return;

            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-avatarPrefab-goToMapAlert"), DialogResult.Yes | DialogResult.No, true, result =>
            {
                if (result != DialogResult.Yes)
                    return;

                AutoFirstOpenContext.GoToSectorOnMainScene(place);
                GoToMainScene();
            });
        }

		/// <summary>
		/// Logs a cancel for a report that was not finished, then closes popups before notifying
		/// listeners.
		/// </summary>
		public void GoToMainScene()
		{
			if(!_isFinished)
				AppModel.Analytics.TryLogBattleReportAction(MessageId, LogBattleAction.Cancel);
			AppViewModel.Popups.CloseAllPopups();

			if(OnBackToMainSceneEvent != null)
			{
				OnBackToMainSceneEvent();

				using(var user = AppModel.ReadUserOrUseCurrent())
				{
					user.Notifications.Clear();
				}
			}
		}
	}
}
