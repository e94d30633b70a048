/*
 * Builds the data a battle replay animation needs from a stored battle-result message, and handles
 * the buttons that replay it or leave it. CreateBattleData reads the message chosen by the static
 * MessageId and fills the left and right user notes and the troop count strings. It turns each
 * side's filtered troop types into BattleUnitConfig entries, then sorts, trims and pairs them into
 * sub-battles. It then picks a total fatality, a simple fatality or neither; unless it is total,
 * it fills each unit's half-round count and its losses for each half-round. The navigation methods
 * close popups and pass control on through OnPlay, OnBackToMainSceneEvent and the static
 * OnCloseAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Base.Forms.MailForm;
using Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Common.Animations
{
    public partial class BattleContext : SimpleContext
    {
        #region -------------------------------------- Consts, fields, events -------------------------------------

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// One troop type on one side; RoundsLoses gets the losses shown per half-round, either in
        /// a single entry from SetTotalFatality or as a list from CalculateTroopDamageList.
        /// </summary>
        public class BattleUnitConfig
        {
            public int Id;
            public long Health;
            public long Loses;
            /// <summary>
            /// Half-rounds this unit stays in the fight: CalculateRounds sets MaxHalfRounds or one
            /// less, and a total fatality sets 1.
            /// </summary>
            public int HalfRounds;
            /// <summary>
            /// Marks the unit that performs the fatality; SetSimpleFatality or SetTotalFatality
            /// sets it on a single config per battle.
            /// </summary>
            public bool Fatality;

            public readonly List<long> RoundsLoses = new List<long>();
        }

        /// <summary>
        /// One paired fight: the smaller side gives exactly one config and the larger side one or
        /// more, as laid out by SpreadUnits.
        /// </summary>
        public class SubBattleConfig
        {
            public readonly List<BattleUnitConfig> AttackerConfigs = new List<BattleUnitConfig>();
            public readonly List<BattleUnitConfig> DefenderConfigs = new List<BattleUnitConfig>();
        }

        public readonly NoteContext LeftUser = new NoteContext();
        public readonly NoteContext RightUser = new NoteContext();
        public readonly StringProperty LeftAliveTroops = new StringProperty();
        public readonly StringProperty LeftTotalTroops = new StringProperty();
        public readonly StringProperty RightAliveTroops = new StringProperty();
        public readonly StringProperty RightTotalTroops = new StringProperty();
        public readonly StringProperty LoadingString = new StringProperty();
        public readonly FloatProperty Progress = new FloatProperty();
        public readonly BoolProperty IsVictory = new BoolProperty();
        /// <summary>
        /// Filled from the local user's troops, the left side, whatever their role, while
        /// DefenderConfigs holds the opponent's; CreateBattleData replaces both with trimmed ranges
        /// after sorting.
        /// </summary>
        public List<BattleUnitConfig> AttackerConfigs;
        public List<BattleUnitConfig> DefenderConfigs;
        public AdvisersReportHelper.Notes RightNote;
        /// <summary>
        /// Static, so every instance shares it; it must name the battle message before
        /// CreateBattleData runs, or no message is found and only the empty lists are set.
        /// </summary>
        public static long MessageId;
        public static Action OnCloseAction;

        public event Action OnPlay;
        public event Action OnBackToMainSceneEvent;

        public long LeftInitCount { get; private set; }
        public long RightInitCount { get; private set; }
        public long LeftAliveCount { get; private set; }
        public long RightAliveCount { get; private set; }
        public int MaxUnitsPerSide { get; private set; }
        public int MaxUnitPerEnemy { get; private set; }
        public int MaxHalfRounds { get; private set; }
        public int TotalFatalityEnemiesMinCount { get; private set; }

        /// <summary>
        /// Percent used by IsBeginingFatality; a value outside 0..100 is ignored and the previous
        /// one kept, which is 0 on a new instance.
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
                {
                    return;
                }
                _simpleFatalityChange = value;
            }
        }

        /// <summary>
        /// Share of a unit's losses moved into one final fatality entry; a value outside 0..1 is
        /// ignored. E.g. 0.5 with 17 losses gives 8.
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
                {
                    return;
                }
                _simpleFatalityFactor = value;
            }
        }

        public bool IsFirstBattle { get; private set; }
        public bool SimpleFatality { get; private set; }
        public bool TotalFatality { get; private set; }
        public bool AttackersFatality { get; private set; }
        public bool YouIsAttacker { get; private set; }
        public bool IsLoseless { get; private set; }
        public List<SubBattleConfig> SubBattles { get; private set; }

        /// <summary>
        /// Lets ToMainScene request the scene switch only once.
        /// </summary>
        private bool _exitAlreadyClicked;
        private int _simpleFatalityChange;
        private float _simpleFatalityFactor;

        #endregion

        #region -------------------------------------- Logic -------------------------------------

        /// <summary>
        /// Must run before SubBattles is read; it returns early with empty lists when the app model
        /// is inactive or the message is missing, and leaves for the main scene when either side
        /// ends up empty.
        /// </summary>
        public void CreateBattleData(int maxUnitsPerSide = 7, int maxUnitsPerUnit = 3, int maxHalfRounds = 6, int totalFatalityEnemiesMinCount = 3, int simpleFatalityChance = 10, float simpleFatalityFactor = 0.5f)
        {
            MaxUnitsPerSide = maxUnitsPerSide;
            MaxUnitPerEnemy = maxUnitsPerUnit;
            MaxHalfRounds = maxHalfRounds;
            TotalFatalityEnemiesMinCount = totalFatalityEnemiesMinCount;
            SimpleFatalityChance = simpleFatalityChance;
            SimpleFatalityFactor = simpleFatalityFactor;
            AttackerConfigs = new List<BattleUnitConfig>();
            DefenderConfigs = new List<BattleUnitConfig>();

            if (!AppModel.IsActive)
                return;
            using (UserReadContext readContext = AppModel.ReadUserOrUseCurrent())
            {
                var msg = readContext.Messages.Repository.GetMessage(MessageId);
                if (msg == null)
                    return;
                var br = msg.Body.BattleResult;

                // A first battle shows up as an attacker id equal to the negated current user id.
                IsFirstBattle = br.AttackerUserId == -AppModel.UserId;
                YouIsAttacker = br.AttackerUserId == readContext.Id;
                // A win means the attacker's result matches the local user's role, so a defender
                // whose attacker lost also wins.
                IsVictory.Set(br.AttackerWon == YouIsAttacker);

                var attackerNotes = AdvisersReportHelper.GetAttackerNotes(readContext, msg);
                var defenderNotes = AdvisersReportHelper.GetDefenderNotes(readContext, msg);
                BattleResultContext.UpdateNote(LeftUser, YouIsAttacker ? attackerNotes : defenderNotes);
                BattleResultContext.UpdateNote(RightUser, YouIsAttacker ? defenderNotes : attackerNotes);

                RightNote = AdvisersReportHelper.GetNotes(msg);

                // FilterTroops keeps only known troop types outside the robot group; a null Troops
                // stays null.
                var troopsInitial = FilterTroops(YouIsAttacker ? br.TroopsInitial : br.OpponentTroopsInitial);
                var opponentsTroopsInitial = FilterTroops(YouIsAttacker ? br.OpponentTroopsInitial : br.TroopsInitial);
                var troopsLosses = FilterTroops(YouIsAttacker ? br.TroopsLosses : br.OpponentTroopsLosses);
                var opponentTroopsLosses = FilterTroops(YouIsAttacker ? br.OpponentTroopsLosses : br.TroopsLosses);

                // These totals use the unfiltered troops; a missing opponent set gives 0, and the
                // right alive count is also 0 when either opponent set is null.
                LeftInitCount = br.TroopsInitial.Capacity();
                RightInitCount = br.OpponentTroopsInitial?.Capacity() ?? 0;
                LeftAliveCount = LeftInitCount - br.TroopsLosses.Capacity();
                RightAliveCount = br.OpponentTroopsLosses != null && br.OpponentTroopsInitial != null
                    ? RightInitCount - br.OpponentTroopsLosses.Capacity()
                    : 0;

                // A zero total is shown as "??".
                LeftTotalTroops.Set(LeftInitCount > 0 ? LeftInitCount.ToString() : "??");
                RightTotalTroops.Set(RightInitCount > 0 ? RightInitCount.ToString() : "??");

                LeftAliveTroops.Set(LeftTotalTroops);
                RightAliveTroops.Set(RightTotalTroops);

                IsLoseless = br.TroopsLosses.IsEmpty;

                // Initial counts go into each list before losses; the loss calls pass true as the
                // last argument.
                SetTroopsCountList(troopsInitial, AttackerConfigs);
                SetTroopsCountList(opponentsTroopsInitial, DefenderConfigs);
                SetTroopsCountList(troopsLosses, AttackerConfigs, true);
                SetTroopsCountList(opponentTroopsLosses, DefenderConfigs, true);

                // After sorting, support units come first and the rest follow by falling strength,
                // so the trimming below keeps the leading entries.
                AttackerConfigs.Sort(this.TroopsComparer);
                DefenderConfigs.Sort(this.TroopsComparer);

                // Each side is capped by maxUnitsPerSide and by maxUnitsPerUnit times the other
                // side's size; defenders use the already trimmed attacker count. E.g. 10
                // attackers, 2 defenders, caps 7 and 3: attackers become min(10,7,6)=6, defenders
                // min(2,7,18)=2.
                AttackerConfigs = AttackerConfigs.GetRange(0, Math.Min(Math.Min(AttackerConfigs.Count, maxUnitsPerSide), maxUnitsPerUnit * DefenderConfigs.Count));
                DefenderConfigs = DefenderConfigs.GetRange(0, Math.Min(Math.Min(DefenderConfigs.Count, maxUnitsPerSide), maxUnitsPerUnit * AttackerConfigs.Count));

                var maxSide = Math.Max(AttackerConfigs.Count, DefenderConfigs.Count);
                var battlesCount = Math.Min(AttackerConfigs.Count, DefenderConfigs.Count);
                // With an empty side there is nothing to pair, so the view leaves instead of
                // building sub-battles.
                if (battlesCount == 0)
                {
                    OnBackToMainScene();
                    return;
                }
                // One sub-battle per unit of the smaller side, with the larger side spread across
                // them.
                var countsList = GetSubbattlesCountsList(maxSide, battlesCount);
                // Sub-battles hold the same config objects as the side lists, so marks and losses
                // set later are seen through both.
                SubBattles = SpreadUnits(battlesCount, countsList, AttackerConfigs, DefenderConfigs);

                // Total fatality takes precedence and a simple fatality is rolled only without it;
                // the total case sets its own single half-round, so rounds and health are
                // calculated only otherwise.
                TotalFatality = IsTotalFatality(br);
                SimpleFatality = !TotalFatality && IsBeginingFatality(msg);
                if (TotalFatality)
                {
                    SetTotalFatality(br);
                }
                else
                {
                    if (SimpleFatality)
                    {
                        SetSimpleFatality(br);
                    }
                    CalculateRounds(SubBattles);
                    CalculateHealth(SubBattles);
                }
            }
        }

        /// <summary>
        /// True when the winner has exactly one troop type and the loser has at least
        /// TotalFatalityEnemiesMinCount types, counted on unfiltered troops. Each side uses initial
        /// troops and falls back to losses; if both are null it logs and returns false.
        /// </summary>
        private bool IsTotalFatality(BattleResult br)
        {
            var wunits = IsVictory ? br.TroopsInitial : br.OpponentTroopsInitial;
            var lunits = IsVictory ? br.OpponentTroopsInitial : br.TroopsInitial;

            if (wunits == null)
                wunits = IsVictory ? br.TroopsLosses : br.OpponentTroopsLosses;
            if (wunits == null)
            {
                Log.Error("Winner troops is null");
                return false;
            }
            if (lunits == null)
                lunits = IsVictory ? br.OpponentTroopsLosses : br.TroopsLosses;
            if (lunits == null)
            {
                Log.Error("Looser troops is null");
                return false;
            }

            return wunits.CountByType.Count == 1 && lunits.CountByType.Count >= TotalFatalityEnemiesMinCount;
        }

        /// <summary>
        /// The attacker's win picks the list and sets AttackersFatality, which
        /// CalculateTroopDamageList uses to give the fatality share to the other side. Index
        /// (Count-1)/2 is the middle: 4 configs pick index 1, 5 pick index 2; the list is non-empty
        /// because CreateBattleData left early otherwise.
        /// </summary>
        private void SetSimpleFatality(BattleResult br)
        {
            AttackersFatality = br.AttackerWon;
            var configs = br.AttackerWon ? AttackerConfigs : DefenderConfigs;
            var fatalUnit = configs[(configs.Count - 1) / 2];
            fatalUnit.Fatality = true;
        }

        /// <summary>
        /// Every config shows all its losses in one half-round, and the first config of the winning
        /// list, the strongest after sorting, performs the fatality.
        /// </summary>
        private void SetTotalFatality(BattleResult br)
        {
            foreach (var unitConfig in AttackerConfigs.Union(DefenderConfigs))
            {
                unitConfig.HalfRounds = 1;
                unitConfig.RoundsLoses.Add(unitConfig.Loses);
            }
            var configs = br.AttackerWon ? AttackerConfigs : DefenderConfigs;
            configs[0].Fatality = true;
        }

        private IEnumerable<KeyValuePair<int, long>> FilterTroops(Troops troops)
        {
            if (troops == null)
                return null;
            return troops.CountByType.Where(pair =>
            {
                var type = StaticData.GetObjectType(pair.Key);
                return type != null &&
                       type.IsTroop &&
                       type.TroopsInfo.GroupId != TroopsGroupId.Robots;
             });
        }

        /// <summary>
        /// Negative places the first argument earlier: units with SupportParameters go before
        /// others, then larger Health times force goes first; equal values give 0.
        /// </summary>
        private int TroopsComparer(BattleUnitConfig firstUnitConfig, BattleUnitConfig secondUnitConfig)
        {
            var firstUnitType = StaticData.GetObjectType(firstUnitConfig.Id);
            var secondUnitType = StaticData.GetObjectType(secondUnitConfig.Id);

            var firstIsSupportUnit = firstUnitType.TroopsInfo.SupportParameters != null;
            var secondIsSupportUnit = secondUnitType.TroopsInfo.SupportParameters != null;

            if (firstIsSupportUnit && !secondIsSupportUnit)
                return -1;
            if (!firstIsSupportUnit && secondIsSupportUnit)
                return 1;
            var firstForce = firstUnitConfig.Health * getForceValueFromUnit(firstUnitType);
            var secondForce = secondUnitConfig.Health * getForceValueFromUnit(secondUnitType);
            if (firstForce > secondForce)
                return -1;
            if (firstForce < secondForce)
                return 1;

            return 0;
        }

        /// <summary>
        /// Reads level 1 stats: recon units use the Defense value of the fourth Defense entry and
        /// all others use Attack, truncated to int.
        /// </summary>
        private int getForceValueFromUnit(SceneObjectType type)
        {
            var info = type.TroopsInfo.GetLevelInfo(1);
            int force;
            if (type.TroopsInfo.KindId == TroopsKindId.Recon)
                force = (int) info.BattleParameters.Defense[3].Defense;
            else
                force = (int) info.BattleParameters.Attack;
            return force;
        }

        /// <summary>
        /// Each unit's losses are split into half-round entries against the other side of its own
        /// sub-battle.
        /// </summary>
        private void CalculateHealth(List<SubBattleConfig> subBattles)
        {
            foreach (var subbattle in subBattles)
            {
                foreach (var unit in subbattle.AttackerConfigs)
                {
                    CalculateTroopDamageList(unit, false, subbattle.DefenderConfigs);
                }
                foreach (var unit in subbattle.DefenderConfigs)
                {
                    CalculateTroopDamageList(unit, true, subbattle.AttackerConfigs);
                }
            }
        }

        /// <summary>
        /// Entries are enemy count times MaxHalfRounds over 2: 2 enemies with 6 half-rounds give 6.
        /// A surviving attacker gets one entry fewer per enemy config wiped out. count is a
        /// divisor, so it must stay above zero.
        /// </summary>
        private void CalculateTroopDamageList(BattleUnitConfig unit, bool isDefender, List<BattleUnitConfig> enemyConfigs)
        {
            var count = enemyConfigs.Count * MaxHalfRounds / 2;

            if (!isDefender && !WillKilled(unit))
            {
                count -= enemyConfigs.Count(config => config.Loses == config.Health);
            }

            // The fatality falls on the side that did not win: defenders when attackers won,
            // attackers otherwise; its amount is truncated.
            var isFatality = AttackersFatality == isDefender && this.SimpleFatality;
            var fatality = isFatality ? (long)(unit.Loses * this.SimpleFatalityFactor) : 0;
            // The rest is split evenly and the remainder adds 1 to the last entries. E.g. 17
            // losses over 6: 2 each, remainder 5, giving [2,3,3,3,3,3]; with factor 0.5, 8 goes to
            // fatality and 9 gives [1,1,1,2,2,2] then 8.
            var simpleLusers = (unit.Loses - fatality) / count;
            var loosCount = (unit.Loses - fatality) % count;

            for (int i = 0; i < count; i++)
            {
                var losCount = simpleLusers + (count - loosCount <= i ? 1 : 0);
                unit.RoundsLoses.Add(losCount);
            }

            if (isFatality)
            {
                unit.RoundsLoses.Add(fatality);
            }
        }

        /// <summary>
        /// A unit is wiped out when its losses equal its health.
        /// </summary>
        private bool WillKilled(BattleUnitConfig config)
        {
            return config.Health == config.Loses;
        }


        #endregion

        #region -------------------------------------- Static logic -------------------------------------

        /// <summary>
        /// Deals maxSide slots round-robin over battlesCount sub-battles, the earlier ones getting
        /// the extras. E.g. maxSide 5, battlesCount 2: 3 rounds give [3,2]. The counts sum to
        /// maxSide, which SpreadUnits relies on to place every unit of the larger side exactly
        /// once.
        /// </summary>
        private static List<int> GetSubbattlesCountsList(int maxSide, int battlesCount)
        {
            var countsList = new List<int>();
            var rounds = maxSide / battlesCount + (maxSide % battlesCount > 0 ? 1 : 0);
            for (int i = 0; i < rounds; i++)
            {
                for (int index = 0; index < battlesCount; index++)
                {
                    if (--maxSide < 0)
                        continue;
                    if (countsList.Count <= index)
                        countsList.Add(0);
                    countsList[index]++;
                }
            }
            return countsList;
        }

        /// <summary>
        /// The larger list, defenders on a tie, is taken in order in blocks sized by countsList,
        /// and the smaller list gives entry battleIndex to each sub-battle. E.g. 5 attackers
        /// against 2 defenders with [3,2]: attackers 0-2 face defender 0 and attackers 3-4 face
        /// defender 1.
        /// </summary>
        private static List<SubBattleConfig> SpreadUnits(int battlesCount, List<int> countsList, List<BattleUnitConfig> attacker, List<BattleUnitConfig> defender)
        {
            var unitIndex = 0;
            var isSwapped = attacker.Count > defender.Count;

            var bigUnitConfigs = isSwapped ? attacker : defender;
            var smallUnitConfigs = isSwapped ? defender : attacker;

            var subBattles = new List<SubBattleConfig>();

            for (int battleIndex = 0; battleIndex < battlesCount; battleIndex++)
            {
                var subBattle = new SubBattleConfig();
                subBattles.Add(subBattle);
                var bigList = isSwapped ? subBattle.AttackerConfigs : subBattle.DefenderConfigs;
                var smallList = isSwapped ? subBattle.DefenderConfigs : subBattle.AttackerConfigs;
                for (int unitBigIndex = 0; unitBigIndex < countsList[battleIndex]; unitBigIndex++)
                {
                    bigList.Add(bigUnitConfigs[unitIndex]);
                    unitIndex++;
                }
                smallList.Add(smallUnitConfigs[battleIndex]);
            }

            return subBattles;
        }

        /// <summary>
        /// Wiped-out defenders stop one half-round early; attackers stay the full MaxHalfRounds if
        /// any defender in their sub-battle survives, otherwise one less. E.g. MaxHalfRounds 6
        /// gives 5 or 6.
        /// </summary>
        private void CalculateRounds(List<SubBattleConfig> subBattles)
        {
            foreach (var subbattle in subBattles)
            {
                var attackersLost = subbattle.DefenderConfigs.FirstOrDefault(config => !WillKilled(config)) != null;

                foreach (var def in subbattle.DefenderConfigs)
                    def.HalfRounds = WillKilled(def) ? MaxHalfRounds - 1 : MaxHalfRounds;
                foreach (var att in subbattle.AttackerConfigs)
                    att.HalfRounds = attackersLost ? MaxHalfRounds : MaxHalfRounds - 1;
            }
        }
        #endregion

        #region -------------------------------------- Navigation -------------------------------------

        /// <summary>
        /// Popups close first; OnPlay is raised only when a handler is attached.
        /// </summary>
        public void OnReplay()
        {
            AppViewModel.Popups.CloseAllPopups();
            OnPlay?.Invoke();
        }

        /// <summary>
        /// Adds a hospital form request to AutoFirstOpenContext before leaving for the main scene.
        /// </summary>
        public void OnHospital()
        {
            AppViewModel.Popups.CloseAllPopups();
            AutoFirstOpenContext.RequiredFormTypes.Add(new AutoFirstOpenContext.FormQuery(FormType.HospitalForm));
            GoToMainScene();
        }

        /// <summary>
        /// The static OnCloseAction runs before leaving, including on the automatic exit from
        /// CreateBattleData when a side is empty.
        /// </summary>
        public void OnBackToMainScene()
        {
            OnCloseAction?.Invoke();
            GoToMainScene();
        }

        /// <summary>
        /// Only the first call switches to the MainSync scene; later calls do nothing.
        /// </summary>
        public void ToMainScene()
        {
            if (!_exitAlreadyClicked)
            {
                AppViewModel.SwitchToScene(SceneId.MainSync);
                _exitAlreadyClicked = true;
            }
        }

        /// <summary>
        /// A fixed roll from the battle time's second plus both user ids plus 11, compared mod 100
        /// with SimpleFatalityChance, so one message always gives the same answer. E.g. second 30,
        /// ids 1000 and 2005: 3046 % 100 = 46, not below 10. In C# a negative sum gives a negative
        /// remainder, which is below any chance of 0 or more.
        /// </summary>
        public bool IsBeginingFatality(Assets.Model.Base.Gameplay.Messages.Data.Message msg)
        {
            var br = msg.Body.BattleResult;
            var sec = msg.Body.BattleResult.Time.Second;
            var defenderTroopHash = br.DefenderUserId ;
            var attackerTroopHash = br.AttackerUserId;

            var res = sec + defenderTroopHash + attackerTroopHash + 11;
            return res % 100 < SimpleFatalityChance;
        }

        /// <summary>
        /// Uses the opponent note's user position first, then its location position; with neither,
        /// or a null position, it stops after closing popups. It navigates only when the dialog
        /// returns Yes.
        /// </summary>
        public void GoToOnMap()
        {
            AppViewModel.Popups.CloseAllPopups();
            MapPos pos;
            if (RightNote.UserNote != null)
            {
                pos = RightNote.UserNote.MapPos;
            }
            else if (RightNote.LocationNote != null)
            {
                pos = RightNote.LocationNote.MapPos;
            }
            else
            {
                return;
            }
            if (pos == null)
                return;

            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-avatarPrefab-goToMapAlert"),
                DialogResult.Yes | DialogResult.No, true, result =>
                {
                    if (result != DialogResult.Yes)
                        return;
                    AutoFirstOpenContext.GoToSectorOnMainScene(pos);
                    GoToMainScene();
                });
        }

        /// <summary>
        /// With no OnBackToMainSceneEvent subscriber it only closes popups; otherwise it raises the
        /// event, then clears the user's notifications inside a read context.
        /// </summary>
        public void GoToMainScene()
        {
            AppViewModel.Popups.CloseAllPopups();
            if (OnBackToMainSceneEvent == null)
                return;
            OnBackToMainSceneEvent();
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                user.Notifications.Clear();
            }
        }

        #endregion
    }
}
