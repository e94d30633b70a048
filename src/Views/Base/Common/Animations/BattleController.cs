/*
 * Loads, builds and plays a battle scene from the data in a BattleView's context, then shows its
 * result. Start reports a quest step, waits, and calls Execute. Execute clears the previous run,
 * has the context build the battle data, and prepares the hero prefab list. It then gathers every
 * needed unit, hero and extra prefab from Resources or bundles. If all are present it calls
 * InitAndPlay at once; otherwise LoadingCoroutine reports progress while bundle callbacks empty
 * _loadingPrefabsList, and the last one triggers InitAndPlay. Each sub-battle reports when it
 * finishes, and only after all have reported are the result UI and OnBattleFinished raised.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.Login.Bundles;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.MailForm;
using Assets.ViewModel.Base.Popups;
using UnityEngine;
using Assets.Views.Base.Common.Bundles;
using Assets.Views.Base.Common.Misc;
using CharacterInfo = Assets.Model.Base.Gameplay.Static.Data.CharacterInfo;

namespace Assets.Views.Base.Common.Animations
{
    public class BattleController : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// Logger named after the declaring type, used for prefab loading errors and empty-army
        /// errors.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Scene markers for the battleground. The corners bound the rectangle units are spread
        /// over, and only the z of each attack point is read, as the depth units move toward.
        /// </summary>
        [Serializable]
        public class BattlegroundPoints
        {
            public GameObject LeftTopCorner;
            public GameObject RightBottomCorner;

            public GameObject LeftAttackPoint;
            public GameObject RightAttackPoint;
        }

        /// <summary>
        /// UI pieces switched on and off around loading, play and result. Every widget is optional
        /// and is checked before use.
        /// </summary>
        [Serializable]
        public class UiBattleConfig
        {
            public UISprite Shade;
            public UIWidget Stats;
            public UIWidget ResultBig;
            public UIWidget Dummy;
            public UIWidget RepeatButton;
            public UIWidget HospitalButton;
            public UIWidget BackButton;
            public UIWidget CancelButton;
            public UIWidget Loading;

            /// <summary>
            /// Seconds for the shade tween, used both to fade out at battle start and to fade in
            /// when leaving.
            /// </summary>
            public float FadeOutDuration = 1;
            public float BattleStartingDelay = 0.5f;
            public float ResultPopupDelay = 1;
        }

        /// <summary>
        /// Limits handed unchanged to Context.CreateBattleData on every Execute; only
        /// UnitPlacingAngle is read by this class itself.
        /// </summary>
        [Serializable]
        public class BattleViewParameters
        {
            public int MaxUnitsPerSide = 5;
            public int MaxUnitPerEnemy = 3;
            public int MaxHalfRounds = 6;

            public int TotalFatalityEnemiesMinCount = 3;
            public int SimpleFatalityChance = 10;
            public float SimpleFatalityFactor = 0.5f;

            /// <summary>
            /// Degrees of arc over which one side's units are fanned around their move target in
            /// SetTargetPoint.
            /// </summary>
            public float UnitPlacingAngle = 180;
        }

        /// <summary>
        /// Raised once per battle, after the result popup or header and the finish buttons are
        /// shown.
        /// </summary>
        public event Action OnBattleFinished;

        public BattleView BattleView;
        public BattleHeroesController HeroesController;

        public BattlegroundPoints PositionPoints;
        public UiBattleConfig UiConfig;
        public BattleViewParameters ViewParameters;

        /// <summary>
        /// Formatted with a base unit id; lowercased, it is both the bundle asset name and the key
        /// OnResourcesLoaded removes from the waiting list.
        /// </summary>
        public string UnitPrefabNameTemplate = "U_{0}";
        /// <summary>
        /// Format string for Resources.Load, also filled with the base unit id; Resources is tried
        /// before bundles.
        /// </summary>
        public string UnitsPrefabsDirectoryPath;

        /// <summary>
        /// Extra object names fetched from bundles before play; they are only waited for, never
        /// stored here.
        /// </summary>
        public List<string> RequiredGameObjects = new List<string>();

        private const string BattlesGameObjectName = "Battles";
        private const string SubBattleGameObjectName = "SubBattle_{0}";

        /// <summary>
        /// Root of all sub-battle objects, destroyed by Clear so each run starts from an empty
        /// hierarchy.
        /// </summary>
        private GameObject _battlesGameObject;
        private List<SubBattleController> _subBattles = new List<SubBattleController>();

        /// <summary>
        /// Root objects of instantiated units per side. LeftArmy and RightArmy pick between these
        /// by Context.YouIsAttacker.
        /// </summary>
        private readonly List<GameObject> _attackerArmy = new List<GameObject>();
        private readonly List<GameObject> _defenderArmy = new List<GameObject>();

        /// <summary>
        /// Prefabs found so far, searched by GetUnitPrefab. Clear leaves this list alone, so a
        /// replay reuses what earlier runs loaded.
        /// </summary>
        private readonly List<GameObject> _loadedUnitsPrefabs = new List<GameObject>();
        /// <summary>
        /// Lowercased names still awaited from bundles. When it becomes empty in OnResourcesLoaded,
        /// the battle starts.
        /// </summary>
        private readonly List<string> _loadingPrefabsList = new List<string>();
        /// <summary>
        /// Names whose hero error callback fired before they were queued, so the check methods can
        /// skip queuing them.
        /// </summary>
        private readonly List<string> _errorPrefabsList = new List<string>();

        /// <summary>
        /// Number of sub-battles that have raised OnFinish. When it equals _subBattles.Count, the
        /// battle is over.
        /// </summary>
        private int _finishCounter;
        /// <summary>
        /// Size of the waiting list when loading began, the denominator for loading progress.
        /// </summary>
        private int _totalWaitingPrefabsCount;

        /// <summary>
        /// Cached answer to whether the bundle now downloading holds an awaited asset, recomputed
        /// only when the bundle name changes.
        /// </summary>
        private bool _requiredBundleIsLoading;
        private string _lastLoadingBundle = string.Empty;

        private List<GameObject> LeftArmy
        {
            // The player's side is always on the left: attackers when the player attacks,
            // defenders otherwise.
            get { return Context.YouIsAttacker ? _attackerArmy : _defenderArmy; }
        }

        private List<GameObject> RightArmy
        {
            get { return Context.YouIsAttacker ? _defenderArmy : _attackerArmy; }
        }

        private Assets.ViewModel.Base.Controls.BattleContext Context
        {
            get { return BattleView.Context; }
        }

        #endregion

        #region LifeCycle

        public IEnumerator Start()
        {
            // The user handle is disposed right after reporting the open-battle quest step, before
            // the start delay.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenBattle, 0);
            }

            yield return new WaitForSeconds(UiConfig.BattleStartingDelay);
            Execute();
            // Subscribed after the first run, so each later play request from the context reruns
            // the whole pipeline.
            Context.OnPlay += Execute;
        }

        public void Execute()
        {
            // Outside play mode nothing is built, so edit-mode calls leave the scene untouched.
            if (!Application.isPlaying)
            {
                return;
            }

            // Clear also unsubscribes CloseBattleground, so this subscription stays single across
            // repeated runs.
            Clear();

            Context.CreateBattleData(
                ViewParameters.MaxUnitsPerSide, ViewParameters.MaxUnitPerEnemy, ViewParameters.MaxHalfRounds,
                ViewParameters.TotalFatalityEnemiesMinCount, ViewParameters.SimpleFatalityChance, ViewParameters.SimpleFatalityFactor);

            Context.OnBackToMainSceneEvent += CloseBattleground;

            // Must run before the resource check, because CheckRaidHeroesResources reads the
            // prefab list this fills.
            InitHeroes();

            CheckResourcesAndPlay();
        }

        private void CheckResourcesAndPlay()
        {
            CheckUnitsResources();
            CheckRaidHeroesResources();
            CheckAdditionalResources();

            // Snapshot taken after all three checks queue their names; it is at least 1 whenever
            // the coroutine starts.
            _totalWaitingPrefabsCount = _loadingPrefabsList.Count;

            if (_loadingPrefabsList.Count == 0)
            {
                InitAndPlay();
            }
            else
            {
                StartCoroutine(LoadingCoroutine());
            }
        }

        private void CheckUnitsResources()
        {
            // Check prefabs
            var units = Context.AttackerConfigs.Union(Context.DefenderConfigs).Select(config => config.Id);
            foreach (var unitId in units)
            {
                // Units mapped to the same base id share one prefab, so all lookups and names use
                // the base id.
                var prefabId = MutantsToBaseUnitsIds.GetBaseUnitId(unitId);

                if (GetUnitPrefab(prefabId) != null)
                {
                    continue;
                }

                var prefabName = string.Format(UnitPrefabNameTemplate, prefabId).ToLower();
                if (_loadingPrefabsList.Contains(prefabName))
                {
                    continue;
                }

                // The Resources path and the bundle name both use the base prefab id.
                var prefab = Resources.Load(string.Format(UnitsPrefabsDirectoryPath, prefabId)) as GameObject;
                // A bundle lookup can return the object at once or register the callbacks and
                // return nothing; only the second case is queued.
                if (!prefab)
                {
                    prefab = AppView.Bundles.
                        GetOrWaitGameObject(prefabName, false, OnResourcesLoaded, OnError);
                }

                if (prefab)
                {
                    _loadedUnitsPrefabs.Add(prefab);
                }
                else
                {
                    // If OnHeroLoadingError already fired for this name during the call, the
                    // recorded error is consumed instead of waiting for a load that will not come.
                    if (!_loadingPrefabsList.Contains(prefabName))
                    {
                        if (_errorPrefabsList.Contains(prefabName))
                        {
                            _errorPrefabsList.Remove(prefabName);
                        }
                        else
                        {
                            _loadingPrefabsList.Add(prefabName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queues hero prefabs that are still missing. A hero prefab found at once needs nothing
        /// more here; a failed one is reported to OnHeroLoadingError, which does not abort the
        /// battle.
        /// </summary>
        private void CheckRaidHeroesResources()
        {
            foreach (var prefabNameSource in HeroesController.RequiredPrefabs)
            {
                var prefabName = prefabNameSource.ToLower();

                if (_loadingPrefabsList.Contains(prefabName))
                {
                    continue;
                }

                var prefab = Resources.Load(string.Format(HeroesController.PrefabsPathTemplate, prefabName)) as GameObject;
                if (!prefab)
                {
                    prefab = AppView.Bundles.
                        GetOrWaitGameObject(prefabName, false, OnResourcesLoaded, OnHeroLoadingError);
                }

                if (!prefab)
                {
                    if (!_loadingPrefabsList.Contains(prefabName))
                    {
                        if (_errorPrefabsList.Contains(prefabName))
                        {
                            _errorPrefabsList.Remove(prefabName);
                        }
                        else
                        {
                            _loadingPrefabsList.Add(prefabName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Extra objects come only from bundles. Missing ones are queued exactly like unit prefabs
        /// and share the OnError abort.
        /// </summary>
        private void CheckAdditionalResources()
        {
            foreach (var goNameResource in RequiredGameObjects)
            {
                var goName = goNameResource.ToLower();

                var go = AppView.Bundles.
                        GetOrWaitGameObject(goName, false, OnResourcesLoaded, OnError);

                if (!go)
                {
                    if (!_loadingPrefabsList.Contains(goName))
                    {
                        if (_errorPrefabsList.Contains(goName))
                        {
                            _errorPrefabsList.Remove(goName);
                        }
                        else
                        {
                            _loadingPrefabsList.Add(goName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs each frame until the waiting list is empty, turning the remaining count plus bundle
        /// download progress into a percentage.
        /// </summary>
        private IEnumerator LoadingCoroutine()
        {
            while (_loadingPrefabsList.Count > 0)
            {
                if (AppView.Bundles.Processing != null)
                {
                    var currentLoadingBundle = AppView.Bundles.Processing.Bundle;
                    if (currentLoadingBundle == null)
                    {
                        _requiredBundleIsLoading = false;
                    }
                    else if (currentLoadingBundle.Name != _lastLoadingBundle)
                    {
                        // True when any awaited name matches an asset of the downloading bundle.
                        // Only then does download progress count toward the bar.
                        _requiredBundleIsLoading = _loadingPrefabsList.FirstOrDefault(
                            s => currentLoadingBundle.Assets.Exists(asset => string.Equals(asset.Name, s))
                            ) != null;

                        _lastLoadingBundle = currentLoadingBundle.Name;
                    }

                    var currentBundleProgress = _requiredBundleIsLoading ?
                        AppView.Bundles.CurrentProgress / _totalWaitingPrefabsCount : 0;
                    // With 4 awaited and 1 left, the base is 100 × (1 − 1/4) = 75. If the current
                    // bundle is required and CurrentProgress is 40, it adds 40/4 = 10, giving 85.
                    var progress = 100f * (1 - (float)_loadingPrefabsList.Count / _totalWaitingPrefabsCount) + currentBundleProgress;
                    Context.LoadingString.Set(string.Format(Assets.Model.Base.Common.Localization.Localizer.Instance
                        .Localize("battleground-loading-downloading"), (int)progress));
                    Context.Progress.Set(progress);
                }

                yield return null;
            }

            // The loop ends only when the list is empty, so the bar is forced to full and the text
            // reset.
            Context.LoadingString.SetLocalizedValue("forms-battleground-loading");
            Context.Progress.Set(100f);
        }

        /// <summary>
        /// Any unit or extra object that fails to load sends the player back to the main scene,
        /// since the battle cannot be built without it.
        /// </summary>
        private void OnError(string prefabName)
        {
            Log.Error(string.Format("Unit's prefab loading error: {0}", prefabName));
            Context.OnBackToMainScene();
        }

        /// <summary>
        /// Hero failures are tolerated. If the name was queued it is dropped and counted as loaded,
        /// which can start the battle; otherwise it is recorded so the check skips queuing it.
        /// </summary>
        private void OnHeroLoadingError(string prefabName)
        {
            Log.Error(string.Format("Hero's prefab loading error: {0}", prefabName));

            if (!_loadingPrefabsList.Remove(prefabName))
            {
                _errorPrefabsList.Add(prefabName);
            }
            else
            {
                OnResourcesLoaded(null);
            }
        }

        /// <summary>
        /// Shared by all three load paths. A null prefab, from a failed hero, only re-checks
        /// whether anything is still awaited.
        /// </summary>
        private void OnResourcesLoaded(GameObject prefab)
        {
            if (prefab)
            {
                _loadedUnitsPrefabs.Add(prefab);
                // The object name is lowercased to match the lowercased keys queued by the check
                // methods.
                _loadingPrefabsList.Remove(prefab.name.ToLower());
            }

            if (_loadingPrefabsList.Count > 0)
            {
                return;
            }

            InitAndPlay();
        }

        /// <summary>
        /// HeroesController is instantiated before the sub-battles. If any unit cannot be built,
        /// the battle is abandoned instead of placed and played.
        /// </summary>
        private void InitAndPlay()
        {
            HeroesController.Instantiate();
            if (InitSubBattles())
            {
                PlaceUnits();
                MakeSchedules();
                Play();
                FadeOutStartingUi();
            }
            else
            {
                Context.OnBackToMainScene();
            }
        }

        /// <summary>
        /// Resets everything one run builds so Execute can run again: unit objects, sub-battles,
        /// the finish count, result UI, loading display and wait lists. Loaded prefabs are kept.
        /// </summary>
        public void Clear()
        {
            foreach (var o in _attackerArmy.Union(_defenderArmy))
            {
                DestroyObject(o);
            }

            DestroyObject(_battlesGameObject);

            _attackerArmy.Clear();
            _defenderArmy.Clear();

            _subBattles.Clear();

            Context.OnBackToMainSceneEvent -= CloseBattleground;

            _finishCounter = 0;
            HideFinishUi();

            Context.LoadingString.SetLocalizedValue("forms-battleground-loading");
            Context.Progress.Set(100f);

            _loadingPrefabsList.Clear();
            _errorPrefabsList.Clear();
            _totalWaitingPrefabsCount = 0;
        }

        /// <summary>
        /// Chooses the player's hero and, from the right-side note, either a target hero (direct
        /// user, or a location's occupant) or a raid location type, then builds the hero prefab
        /// list.
        /// </summary>
        private void InitHeroes()
        {
            if (!HeroesController)
            {
                return;
            }

            CharacterInfo playerHero;
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                playerHero = StaticData.Current.CharacterData.Characters
                    .FirstOrDefault(c => c.Id == user.Character.CharacterTypeId);
            }

            CharacterInfo targetHero = null;
            RaidLocationTypeId? raidLocationType = null;

            var note = Context.RightNote;
            if (note.UserNote != null)
            {
                targetHero = StaticData.Current.CharacterData.Characters
                    .FirstOrDefault(c => c.Id == note.UserNote.CharacterTypeId);
            }
            else if (note.LocationNote != null)
            {
                // A location with no occupant yields no target hero, and hero lookups that match
                // no character id also stay null.
                var occupantNote = note.LocationNote.OccupantUserId == null ? null : AppModel.UserNotes[note.LocationNote.OccupantUserId.Value];
                targetHero = occupantNote == null ? null : StaticData.Current.CharacterData.Characters
                    .FirstOrDefault(c => c.Id == occupantNote.CharacterTypeId);
            }
            else if (note.RaidLocation != null)
            {
                raidLocationType = note.RaidLocation.TypeId;
            }

            // The first argument is the inverted victory flag read from the context.
            HeroesController.InitRequiredPrefabsList(!Context.IsVictory.Read(), playerHero, targetHero, raidLocationType);
        }

        /// <summary>
        /// Builds one SubBattle_N child with a SubBattleController for each context sub-battle,
        /// wires its events and instantiates left then right units. It returns false at the first
        /// unit failure, leaving built parts for Clear.
        /// </summary>
        public bool InitSubBattles()
        {
            _battlesGameObject = new GameObject(BattlesGameObjectName);
            _battlesGameObject.transform.parent = transform;
            _battlesGameObject.transform.localEulerAngles = Vector3.zero;

            _subBattles = new List<SubBattleController>();
            for (var battleIndex = 0; battleIndex < Context.SubBattles.Count; battleIndex++)
            {
                var subBattleGameObject = new GameObject(string.Format(SubBattleGameObjectName, battleIndex));
                subBattleGameObject.transform.parent = _battlesGameObject.transform;
                subBattleGameObject.transform.localEulerAngles = Vector3.zero;
                var battle = subBattleGameObject.AddComponent<SubBattleController>();
                battle.YouIsAttacker = Context.YouIsAttacker;
                // All sub-battles report to the same handlers, so fatality, finish counting and
                // stats are aggregated here.
                battle.OnFatality += OnFatality;
                battle.OnFinish += OnFinish;
                battle.OnRefreshUi += OnStatsChange;

                _subBattles.Add(battle);

                if (!InstantiateUnits(battle, Context.SubBattles[battleIndex], false) ||
                    !InstantiateUnits(battle, Context.SubBattles[battleIndex], true))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Spreads each army evenly across the battleground width, the left army at the top z and
        /// the right at the bottom z. With a width of 10 and 4 units the step is 2.5, giving x
        /// offsets 1.25, 3.75, 6.25 and 8.75 from the left edge.
        /// </summary>
        public void PlaceUnits()
        {
            var battlegroundDiff = PositionPoints.RightBottomCorner.transform.localPosition -
                                   PositionPoints.LeftTopCorner.transform.localPosition;
            var topPosition = PositionPoints.LeftTopCorner.transform.localPosition.z;
            var bottomPosition = PositionPoints.RightBottomCorner.transform.localPosition.z;
            var leftPosition = PositionPoints.LeftTopCorner.transform.localPosition.x;

            var leftOffset = battlegroundDiff.x / LeftArmy.Count;

            for (var unitIndex = 0; unitIndex < LeftArmy.Count; unitIndex++)
            {
                LeftArmy[unitIndex].transform.localPosition =
                    new Vector3(leftPosition + (unitIndex + 0.5f) * leftOffset, 0, topPosition);
            }

            var rightOffset = battlegroundDiff.x / RightArmy.Count;

            for (var unitIndex = 0; unitIndex < RightArmy.Count; unitIndex++)
            {
                RightArmy[unitIndex].transform.localPosition =
                    new Vector3(leftPosition + (unitIndex + 0.5f) * rightOffset, 0, bottomPosition);
            }

            // Move targets are set after positions, since each sub-battle's target x is read from
            // its units' parent position.
            foreach (var battle in _subBattles)
            {
                SetMoveTargetsPoints(battle,
                    PositionPoints.LeftAttackPoint.transform.localPosition.z,
                    PositionPoints.RightAttackPoint.transform.localPosition.z);
            }
        }

        /// <summary>
        /// Builds each unit's list of animation steps. An optional Fatality comes first, then
        /// either one Move and a final Attack or DeathAttack per unit in total-fatality mode, or
        /// Move plus the alternating main schedule.
        /// </summary>
        private void MakeSchedules()
        {
            foreach (var battle in _subBattles)
            {
                // Если есть юнит с флагом "фатальность", ставить в его расписание фатальность
                var fatalityUnit = battle.AttackerUnits.Union(battle.DefenderUnits).FirstOrDefault(unit => unit.Config.Fatality);
                if (fatalityUnit != null)
                {
                    // Only the first unit with the fatality flag gets the Fatality step, in each
                    // sub-battle.
                    fatalityUnit.Schedule.Add((int)HalFState.Fatality);
                }

                // Если включена общая фатальность, раздать расписания юнитам без фатальности. В противном случае - основные расписания
                if (Context.TotalFatality)
                {
                    foreach (var unit in battle.AttackerUnits.Union(battle.DefenderUnits).Where(unit => !unit.Config.Fatality))
                    {
                        unit.Schedule.Add((int)HalFState.Move);
                        // A unit whose losses equal its health gets DeathAttack, the dying variant
                        // of its single attack.
                        unit.Schedule.Add(unit.Config.Loses == unit.Config.Health ?
                            (int)HalFState.DeathAttack : (int)HalFState.Attack);
                    }
                }
                else
                {
                    foreach (var unit in battle.AttackerUnits)
                    {
                        unit.Schedule.Add((int)HalFState.Move);
                    }
                    foreach (var unit in battle.DefenderUnits)
                    {
                        unit.Schedule.Add((int)HalFState.Move);
                    }

                    SetMainSchedule(battle, false);
                    SetMainSchedule(battle, true);
                }

                // Called after all schedules are filled, so controllers subscribe and learn their
                // enemies with complete schedules.
                battle.SubscribeAllControllers();
                battle.SetEnemiesList();
            }
        }

        public void Play()
        {
            Context.LogStartBattle();
            foreach (var battle in _subBattles)
            {
                battle.InitAndPlay();
            }
        }

        /// <summary>
        /// Each sub-battle calls this once when it ends. The battle-level finish runs only when the
        /// last one reports.
        /// </summary>
        private void OnFinish()
        {
            _finishCounter++;
            if (_finishCounter != _subBattles.Count)
            {
                return;
            }

            Context.LogFinishBattle();
            if (HeroesController)
            {
                HeroesController.PlayEnding();
            }

            StartCoroutine(OnFinishCoroutine());
        }

        /// <summary>
        /// After the popup delay, a battle message with trophies opens the result popup, which
        /// shows the header when closed. Without trophies the header appears at once. Finish
        /// buttons, final stats and OnBattleFinished follow in both cases.
        /// </summary>
        private IEnumerator OnFinishCoroutine()
        {
            yield return new WaitForSeconds(UiConfig.ResultPopupDelay);

            var prizeExists = false;

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var msg = BattlegroundResultPopupContext.GetMessage(user, Assets.ViewModel.Base.Controls.BattleContext.MessageId);
                if (msg != null)
                {
                    var prize = BattleResultContext.GetTrophiesContexts(user, msg.Body).ToList();
                    prizeExists = prize.Count > 0;
                }
            }

            if (prizeExists)
            {
                if (UiConfig.Stats)
                {
                    UiConfig.Stats.gameObject.SetActive(false);
                }

                AppViewModel.Popups.Open(PopupType.BattlegroundResultPopup,
                    new BattlegroundResultPopupContext.State
                    {
                        MessageId = Assets.ViewModel.Base.Controls.BattleContext.MessageId,
                        CloseCallback = ShowResultHeader
                    });
            }
            else
            {
                ShowResultHeader();
            }

            ShowFinishButtons();

            // _finishCounter now equals the sub-battle count, so stats switch to the final counts
            // held by the context.
            OnStatsChange();

            if (OnBattleFinished != null)
            {
                OnBattleFinished();
            }
        }

        private void OnFatality()
        {
            foreach (var battle in _subBattles)
            {
                // Takes right units on victory and left units otherwise. Units with no positive
                // loss in any round get their remaining schedule cleared after the damage.
                var currentArmy = Context.IsVictory.Read() ? battle.RightUnits : battle.LeftUnits;
                foreach (var unit in currentArmy)
                {
                    unit.ExecuteFatalityDamage();
                    if (!unit.Config.RoundsLoses.Any(l => l > 0))
                    {
                        unit.Schedule.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Cancels callbacks for every name still awaited, both the unit pairing and the hero error
        /// pairing, then fades the shade in and moves to the main scene when it finishes.
        /// </summary>
        private void CloseBattleground()
        {
            foreach (var prefab in _loadingPrefabsList)
            {
                AppView.Bundles.UnsubscribeLoadingGameObject(prefab, OnResourcesLoaded, OnError);
                AppView.Bundles.UnsubscribeLoadingGameObject(prefab, null, OnHeroLoadingError);
            }

            FadeInStartingUi(CloseBattlegroundCallback);
        }

        private void CloseBattlegroundCallback()
        {
            if (UiConfig.BackButton)
            {
                UiConfig.BackButton.gameObject.SetActive(false);
            }

            Context.ToMainScene();
        }

        /// <summary>
        /// Looks up a loaded prefab by the formatted base-id name, ignoring case, so lowercased
        /// bundle names still match the template.
        /// </summary>
        private GameObject GetUnitPrefab(int unitId)
        {
            var prefabId = MutantsToBaseUnitsIds.GetBaseUnitId(unitId);
            return _loadedUnitsPrefabs.FirstOrDefault(o => string.Equals(
                o.name, string.Format(UnitPrefabNameTemplate, prefabId), StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Both sides aim at one shared x, taken from one unit's parent position: the first right
        /// unit when there is more than one left unit, else the first left unit. Left units aim at
        /// the right attack depth, right units at the left.
        /// </summary>
        private void SetMoveTargetsPoints(SubBattleController battle, float left, float right)
        {
            var range = right - left;
            var randomUnit = battle.LeftUnits.Count > 1 ? battle.RightUnits[0] : battle.LeftUnits[0];
            float position = randomUnit.Unit.transform.parent.localPosition.x;

            for (int i = 0; i < battle.LeftUnits.Count; i++)
            {
                SetTargetPoint(battle.LeftUnits, i, range, new Vector3(position, 0 /* y-offset */, right), false);
            }

            for (int i = 0; i < battle.RightUnits.Count; i++)
            {
                SetTargetPoint(battle.RightUnits, i, range, new Vector3(position, 0 /* y-offset */, left), true);
            }
        }

        /// <summary>
        /// Fans the side's units over an arc around the target. Slices of UnitPlacingAngle / count
        /// cover 270 − angle to 270 degrees. With 180 degrees and 3 units the angles are 120, 180
        /// and 240, and the middle unit keeps its x while moving the full range in z.
        /// </summary>
        private void SetTargetPoint(List<SubBattleController.ScheduledUnit> units, int index, float attackPointsRange,
            Vector3 targetPoint, bool isRight)
        {
            var unit = units[index];
            // The radius is the distance between the attack depths plus this unit's FrontRange.
            var range = attackPointsRange + unit.Unit.FrontRange;

            var placingPeriod = ViewParameters.UnitPlacingAngle / units.Count;
            var placingDegreeAngle = 90f + placingPeriod / 2 + placingPeriod * index + 180 - ViewParameters.UnitPlacingAngle;
            var placingRadAngle = Mathf.Deg2Rad * placingDegreeAngle;
            var x = range * Mathf.Sin(placingRadAngle);
            var y = range * Mathf.Cos(placingRadAngle);

            targetPoint.x -= x;
            // Right units get the z offset mirrored, so both sides fan out facing each other.
            targetPoint.z += y * (isRight ? -1 : 1);

            // The point is in this controller's local space and is stored in world space.
            unit.Unit.MoveTarget = transform.TransformPoint(targetPoint);
        }

        /// <summary>
        /// Picks defender configs when isRight equals YouIsAttacker and attacker configs otherwise,
        /// matching RightArmy and LeftArmy. It instantiates each unit, binds its first animation
        /// controller and adds a ScheduledUnit to the sub-battle side.
        /// </summary>
        private bool InstantiateUnits(SubBattleController subBattle, Assets.ViewModel.Base.Controls.BattleContext.SubBattleConfig subBattleConfig, bool isRight)
        {
            for (int iConfig = 0; iConfig < (isRight == Context.YouIsAttacker ? subBattleConfig.DefenderConfigs.Count : subBattleConfig.AttackerConfigs.Count); iConfig++)
            {
                var config = (isRight == Context.YouIsAttacker ? subBattleConfig.DefenderConfigs : subBattleConfig.AttackerConfigs)[iConfig];

                var unitPrefab = GetUnitPrefab(config.Id);

                GameObject freshUnit;
                if (unitPrefab)
                {
                    // The unit joins the army list before its controller is checked, so even a
                    // failed unit is destroyed by the next Clear.
                    freshUnit = NGUITools.AddChild(gameObject, unitPrefab, false);
                    (isRight ? RightArmy : LeftArmy).Add(freshUnit);
                }
                else
                {
                    Log.Error("Unit prefab is null: " + config.Id);
                    Context.OnBackToMainScene();
                    return false;
                }

                freshUnit.SetActive(true);
                freshUnit.name = config.Id.ToString();

                var controllers = freshUnit.GetComponentsInChildren<BattleUnitAnimationController>(true);
                var controller = controllers != null && controllers.Length > 0 ? controllers[0] : null;
                // A missing controller returns false without logging; InitAndPlay then sends the
                // player back to the main scene.
                if (!controller)
                {
                    return false;
                }

                controller.Config = config;
                controller.ResetUi(isRight);

                var scheduledUnit = new SubBattleController.ScheduledUnit
                {
                    Unit = controller,
                    Config = config
                };
                // Initial, current and dead counts start from the config's health; OnStatsChange
                // sums these counts.
                scheduledUnit.Unit.InitCount = config.Health;
                scheduledUnit.Unit.CurrentCount = config.Health;
                scheduledUnit.Unit.DeadCount = 0;

                (isRight ? subBattle.RightUnits : subBattle.LeftUnits).Add(scheduledUnit);
                // Reparented under its sub-battle after creation, so the local positions set in
                // PlaceUnits are relative to that sub-battle.
                freshUnit.transform.parent = subBattle.transform;
            }

            return true;
        }

        /// <summary>
        /// Appends alternating Defend and Attack steps for one side for each of its half-rounds.
        /// The attacker side starts with Defend and the defender side with Attack: with 4
        /// half-rounds, attackers get Defend, Attack, Defend, Attack.
        /// </summary>
        private void SetMainSchedule(SubBattleController subBattle, bool isDefender)
        {
            var attackers = isDefender ? subBattle.DefenderUnits : subBattle.AttackerUnits;
            var defenders = isDefender ? subBattle.AttackerUnits : subBattle.DefenderUnits;

            for (int attackerIndex = 0; attackerIndex < attackers.Count; attackerIndex++)
            {
                var schedule = attackers[attackerIndex].Schedule;
                var config = attackers[attackerIndex].Config;

                for (int halfRoundIndex = 0; halfRoundIndex < config.HalfRounds; halfRoundIndex++)
                {
                    // Attacker and defender take turns across half-rounds. The attacker defends on
                    // odd half-rounds and the defender on even ones. On each of its own turns a
                    // unit adds one Attack while an enemy is still alive in that half-round: an Attack
                    // hits every enemy whose next step is TakeHit.
                    if (halfRoundIndex % 2 == (isDefender ? 1 : 0))
                    {
                        schedule.Add((int)HalFState.Defend);
                    }
                    else
                    {
                        // Adds at most one Attack, and only if some enemy still has a half-round
                        // at this index; otherwise that turn adds nothing.
                        schedule.AddRange((
                            from unit in defenders
                            where unit.Config.HalfRounds > halfRoundIndex
                            select (int)HalFState.Attack).Take(1));

                        // The final Attack becomes DeathAttack only when it was added in this
                        // unit's last half-round and the unit loses all of its health.
                        if (schedule.Count > 0 && schedule[schedule.Count - 1] == (int)HalFState.Attack &&
                            halfRoundIndex == config.HalfRounds - 1 &&
                            config.Loses == config.Health)
                        {
                            schedule[schedule.Count - 1] = (int)HalFState.DeathAttack;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reveals the result header and stats, hides the placeholder, and shows the loss display
        /// of every unit that has a UI.
        /// </summary>
        private void ShowResultHeader()
        {
            if (UiConfig.ResultBig)
            {
                UiConfig.ResultBig.gameObject.SetActive(true);
            }

            if (UiConfig.Stats)
            {
                UiConfig.Stats.gameObject.SetActive(true);
            }

            if (UiConfig.Dummy)
            {
                UiConfig.Dummy.gameObject.SetActive(false);
            }

            var loseses = _subBattles.
                SelectMany(controller => controller.AttackerUnits.Union(controller.DefenderUnits)).
                Where((unit, i) => unit.Unit.Ui).
                Select(unit => unit.Unit);
            foreach (var unit in loseses)
            {
                unit.Ui.ShowLoses();
            }
        }

        private void ShowFinishButtons()
        {
            if (UiConfig.RepeatButton)
            {
                UiConfig.RepeatButton.gameObject.SetActive(true);
            }

            // Hospital is offered only after a battle with losses that is not the first battle.
            if (UiConfig.HospitalButton && !Context.IsLoseless && !Context.IsFirstBattle)
            {
                UiConfig.HospitalButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Reverses the result header for a new run, bringing back the placeholder that
        /// ShowResultHeader hides.
        /// </summary>
        private void HideFinishUi()
        {
            if (UiConfig.ResultBig)
            {
                UiConfig.ResultBig.gameObject.SetActive(false);
            }

            if (UiConfig.Dummy)
            {
                UiConfig.Dummy.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Swaps the loading UI for stats, then shows the shade at full opacity and fades it to
        /// transparent over FadeOutDuration before disabling it.
        /// </summary>
        private void FadeOutStartingUi()
        {
            if (UiConfig.Loading)
            {
                UiConfig.Loading.gameObject.SetActive(false);
            }

            if (UiConfig.Stats)
            {
                UiConfig.Stats.gameObject.SetActive(true);
            }

            if (UiConfig.CancelButton)
            {
                UiConfig.CancelButton.gameObject.SetActive(false);
            }

            if (!UiConfig.Shade)
            {
                return;
            }

            UiConfig.Shade.gameObject.SetActive(true);
            UiConfig.Shade.color = new Color(UiConfig.Shade.color.r, UiConfig.Shade.color.g, UiConfig.Shade.color.b, 1);

            var tweenAlpha = TweenAlpha.Begin(UiConfig.Shade.gameObject, UiConfig.FadeOutDuration, 0);
            tweenAlpha.SetOnFinished(() => UiConfig.Shade.gameObject.SetActive(false));
        }

        private void FadeInStartingUi(Action callback)
        {
            // Without a shade, the callback runs at once, so closing the battleground still reaches
            // ToMainScene.
            if (!UiConfig.Shade)
            {
                callback();
                return;
            }

            if (UiConfig.CancelButton)
            {
                UiConfig.CancelButton.gameObject.SetActive(false);
            }

            UiConfig.Shade.gameObject.SetActive(true);

            // Fades to full opacity with the same duration as the fade-out, and only runs the
            // callback when the tween finishes.
            var tweenAlpha = TweenAlpha.Begin(UiConfig.Shade.gameObject, UiConfig.FadeOutDuration, 1);
            tweenAlpha.SetOnFinished(() => callback());
        }

        /// <summary>
        /// Sums current and initial counts over the first animation controller of each unit per
        /// side. If either side has no units, it logs and leaves the displayed values unchanged.
        /// </summary>
        private void OnStatsChange()
        {
            var attackerControllers = _attackerArmy.Select(o => o.GetComponentInChildren<BattleUnitAnimationController>());
            var defenderControllers = _defenderArmy.Select(o => o.GetComponentInChildren<BattleUnitAnimationController>());

            var attackers = attackerControllers as IList<BattleUnitAnimationController> ?? attackerControllers.ToList();
            var defenders = defenderControllers as IList<BattleUnitAnimationController> ?? defenderControllers.ToList();

            if (attackers.Count == 0 || defenders.Count == 0)
            {
                Log.Error("Army is null");
                return;
            }

            var aliveLeftTroops = attackers.Sum(controller => controller.CurrentCount);
            var initLeftTroops = attackers.Sum(controller => controller.InitCount);
            var aliveRightTroops = defenders.Sum(controller => controller.CurrentCount);
            var initRightTroops =  defenders.Sum(controller => controller.InitCount);

            // While sub-battles are still running, the shown values are context start counts minus
            // losses so far. If the player attacks with LeftInitCount 100 and attackers drop from
            // 30 to 20, the left shows 90.
            if (_finishCounter != _subBattles.Count)
            {
                var realRightTroops = initRightTroops - aliveRightTroops;
                var realLeftTroops = initLeftTroops - aliveLeftTroops;
                Context.LeftAliveTroops.Set(Context.LeftInitCount -
                    (Context.YouIsAttacker ? realLeftTroops : realRightTroops));
                // A right start count of zero or less shows "??" instead of a number, both during
                // and after the battle.
                Context.RightAliveTroops.Set(Context.RightInitCount > 0 ?
                    (Context.RightInitCount - (Context.YouIsAttacker ? realRightTroops : realLeftTroops)).ToString() : "??");
            }
            else
            {
                // After every sub-battle has finished, the context's final alive counts are shown
                // instead of the animated ones.
                Context.LeftAliveTroops.Set(Context.LeftAliveCount);
                Context.RightAliveTroops.Set(Context.RightInitCount > 0 ?
                    Context.RightAliveCount.ToString() : "??");
            }
        }
        #endregion
    }
}
