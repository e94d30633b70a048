/*
 * Runs the tutorial wizards. At start it gathers the Wizard components under this object and drops
 * those whose id plus 4 is in the user's completed list. It sorts the rest, then either resumes a
 * wizard saved in local settings or starts the first one that qualifies. After that, each
 * subscribed building, quest, technology, form, popup, map, forms-chain or scene notification
 * loads the shared Event with its change and runs Check. Check can finish, start, advance or
 * cancel the single active wizard. Event turns a change into a list of ints that a WizardCondition
 * tests through IsApplies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Dependencies.Utility;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Base.Forms.BuildingShop;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Base.Forms.TechInfo;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Nords.Forms.UserInfo;
using Assets.Views.Base;
using Assets.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.Nords.Controls.Wizard2
{
    /// <summary>
    /// Singleton holding at most one active wizard at a time. Every other candidate waits in
    /// _nonFinishedWizards until its start condition holds.
    /// </summary>
    public class WizardManager2 : SingletonBehavior<WizardManager2>
    {
        #region StoredWizard

        /// <summary>
        /// The stored value has the form "wizardId#stepId#userId", written by SaveWizardLocalData
        /// and parsed by TryLoadWizardLocalData.
        /// </summary>
        private const string StoredWizardKey = "StoredWizardKey";

        /// <summary>
        /// While the active wizard's id is in this list, CheckWizardsForStart skips every
        /// candidate, including WizardWithForceStart.
        /// </summary>
        [WizardEnumsHelpers.WizardIdAsIntAttribute]
        public List<int> ImmutableWizards;

        /// <summary>
        /// When CancelWizard cancels a wizard whose id is listed here, OnWizardFinished runs, so
        /// the wizard is recorded as completed and not just dropped.
        /// </summary>
        [WizardEnumsHelpers.WizardIdAsIntAttribute]
        public List<int> WizardsForFinishBySkip;

        /// <summary>
        /// The only candidate CheckWizardsForStart may start while another wizard is active.
        /// OnWizardStarting then force-cancels the current one.
        /// </summary>
        [WizardEnumsHelpers.WizardIdAsIntAttribute]
        public int WizardWithForceStart;

        /// <summary>
        /// Null when no wizard runs. A wizard whose RemoveAfterStart is false can be active and
        /// still sit in _nonFinishedWizards.
        /// </summary>
        private Wizard _activeWizard;
        private NordsWizardPopupManager _wPopup;
        /// <summary>
        /// Set from CancelWizard's argument. While it is true, wizards with AffectedByUserSkip are
        /// not auto-started, and nothing shown here sets it back.
        /// </summary>
        private bool _wizardWasCancelled;
        /// <summary>
        /// Kept in Wizard.SortMethod order after each removal, so start attempts always try
        /// candidates in that order.
        /// </summary>
        private readonly List<Wizard> _nonFinishedWizards = new List<Wizard>();
        /// <summary>
        /// One reusable event for all handlers. Each handler fills it with Make and runs Check
        /// inside a using block, so Dispose resets it afterwards.
        /// </summary>
        private readonly Event _currentEvent = new Event();

        /// <summary>
        /// Example: the record "3#12#1001" resumes wizard 3 at step 12 only if the current UserId
        /// is 1001 and wizard 3 is still unfinished. Returns true only when the wizard is running
        /// afterwards, and in that case it becomes the active wizard.
        /// </summary>
        protected bool TryLoadWizardLocalData()
        {
            string sWizardIdStepLoginstr = AppModel.Settings.Local.GetString(StoredWizardKey);
            if (string.IsNullOrEmpty(sWizardIdStepLoginstr))
                return false;

            string[] strings = sWizardIdStepLoginstr.Split(new[] {'#'});
            if (strings.Length == 0)
                return false;

            // A part that fails to parse leaves its value at 0, which still passes the
            // non-negative checks below.
            int wId;
            int.TryParse(strings[0], out wId);
            int stepId;
            int.TryParse(strings[1], out stepId);
            long login;
            long.TryParse(strings[2], out login);

            // The login comparison ignores a record saved under another account on the same
            // device.
            bool isStepContainsData = wId >= 0 && stepId >= 0 && login == AppModel.UserId;
            if (!isStepContainsData)
                return false;

            Wizard wizard = _nonFinishedWizards.FirstOrDefault(x => x.Id == wId);
            if (wizard == null)
                return false;

            wizard.TryForceStart(_currentEvent, stepId, false);
            // TryForceStart returns nothing, so success is read from Running.
            if (!wizard.Running)
                return false;

            // Taken out of the candidate list so CheckWizardsForStart does not try to start it a
            // second time.
            _nonFinishedWizards.RemoveFast(wizard);
            _activeWizard = wizard;

            // Gives the resumed step an immediate check against the current event, which
            // OnStarting has filled as the initial snapshot.
            CheckSteps();

            return true;
        }

        /// <summary>
        /// Called when a wizard finishes and when a loading scene appears, so a finished or
        /// abandoned wizard is not resumed later.
        /// </summary>
        protected void RemoveWizardLocalData()
        {
            AppModel.Settings.Local.DeleteKey(StoredWizardKey);
            AppModel.Settings.Local.Save();
        }

        protected void SaveWizardLocalData()
        {
            // Outside a resume point nothing is written and the earlier record is kept, so a
            // restart goes back to the last resume point.
            if (_activeWizard == null || _activeWizard.CurrentActiveStep == null || !_activeWizard.IsResumePoint)
                return;

            StringBuilder storageline = new StringBuilder();

            storageline.Append(_activeWizard.Id);
            storageline.Append("#");
            storageline.Append(_activeWizard.CurrentActiveStep.Id);
            storageline.Append("#");
            storageline.Append(AppModel.UserId);

            AppModel.Settings.Local.SetString(StoredWizardKey, storageline.ToString());
            AppModel.Settings.Local.Save();
        }

        #endregion

        #region SoundTracks

        /// <summary>
        /// Returns an empty string when there is no active wizard or step.
        /// </summary>
        internal string GetSoudTrack()
        {
            return _activeWizard == null || _activeWizard.CurrentActiveStep == null
                ? string.Empty
                : _activeWizard.CurrentActiveStep.GetSounTrackName();
        }

        #endregion

        #region Listening notifications

        /// <summary>
        /// Unity passes the scene's build index, which is cast to SceneId. Main scenes hook the
        /// sector toggle. Loading scenes wipe the saved progress and destroy this component only,
        /// not its GameObject.
        /// </summary>
        protected void OnLevelWasLoaded(int levelIndex)
        {
            var result = (SceneId) levelIndex;
            switch (result)
            {
                case SceneId.Main:
                case SceneId.MainSync:
                    TrySubscribeSceneContext();
                    break;

                case SceneId.Loading:
                case SceneId.IntroLoading:
                    RemoveWizardLocalData();
                    DestroyImmediate(this);
                    break;
            }
        }

        /// <summary>
        /// Called whenever a wizard starts during OnStarting. It holds back the main scene's
        /// automatic first opening.
        /// </summary>
        private void TryPreventFormOpening()
        {
            MainSceneContext sceneContext = AppViewModel.MainScene.TryGetContext(TryPreventFormOpening);
            if (sceneContext != null)
                sceneContext.AutoFirstOpening.PreventAutoStart();
        }

        /// <summary>
        /// Runs at the start of every CancelWizard, even when no wizard is active. It lifts the
        /// hold set by TryPreventFormOpening.
        /// </summary>
        private void ResetAutoStartRestriction()
        {
            MainSceneContext sceneContext = AppViewModel.MainScene.TryGetContext(ResetAutoStartRestriction);
            if (sceneContext != null && sceneContext.AutoFirstOpening != null)
                sceneContext.AutoFirstOpening.Reset();
        }

        /// <summary>
        /// Model events are hooked through a short-lived user read context, then the view-model
        /// form and scene events, then every popup manager. Called from OnEnable only when wizards
        /// are activated.
        /// </summary>
        protected void Subscribe()
        {
            using (UserReadContext sceneContext = AppModel.ReadUser())
            {
                sceneContext.Sector.OnBuildingFinished.Subscribe(OnBuildingChanged);
                sceneContext.Sector.OnBuildingsAdded.Subscribe(OnBuildingChanged);
                sceneContext.Quests.QuestStateChanged.Subscribe(OnQuestStateChanged);
                sceneContext.Technologies.OnChanged.Subscribe(OnTechChanged);
            }

            AppViewModel.OnSceneLoaded += OnSceneChanged;
            AppViewModel.Forms.FormsChainOpened.OnChange += FormsChainChanged;
            AppViewModel.Forms.OnFormStateChanged += OnFormStateChanged;
            for (int i = 0; i < AppViewModel.PopupManagers.Length; i++)
            {
                AppViewModel.PopupManagers[i].PopupChanged += OnPopupChanged;
            }
        }

        protected void Unsubscribe()
        {
            // Model handlers are detached only while the model is active. View-model handlers and
            // the map listener are detached in either case.
            if (AppModel.IsActive)
            {
                using (UserReadContext sceneContext = AppModel.ReadUser())
                {
                    sceneContext.Sector.OnBuildingFinished.Unsubscribe(OnBuildingChanged);
                    sceneContext.Sector.OnBuildingsAdded.Unsubscribe(OnBuildingChanged);
                    sceneContext.Quests.QuestStateChanged.Unsubscribe(OnQuestStateChanged);
                    sceneContext.Technologies.OnChanged.Unsubscribe(OnTechChanged);
                }
            }

            AppViewModel.OnSceneLoaded -= OnSceneChanged;
            AppViewModel.Forms.OnFormStateChanged -= OnFormStateChanged;
            AppViewModel.Forms.FormsChainOpened.OnChange -= FormsChainChanged;
            TryUnsubscribeMainSceneContext();

            for (int i = 0; i < AppViewModel.PopupManagers.Length; i++)
            {
                AppViewModel.PopupManagers[i].PopupChanged -= OnPopupChanged;
            }
        }

        /// <summary>
        /// Hooks the sector toggle only if the main scene context exists when this is called.
        /// </summary>
        private void TrySubscribeSceneContext()
        {
            MainSceneContext sceneContext = AppViewModel.MainScene.TryGetContext(TrySubscribeSceneContext);
            if (sceneContext != null)
            {
                sceneContext.SectorActive.OnChange += OnMapStateChanged;
            }
        }

        private void TryUnsubscribeMainSceneContext()
        {
            MainSceneContext sceneContext =
                AppViewModel.MainScene.TryGetContext(TryUnsubscribeMainSceneContext);
            if (sceneContext != null)
            {
                sceneContext.SectorActive.OnChange -= OnMapStateChanged;
            }
        }

        #endregion

        /// <summary>
        /// Returns -1 with no active wizard. MakeExplicitCall compares against this value to drop
        /// calls aimed at another step.
        /// </summary>
        public int ActiveWizardStepId
        {
            get { return _activeWizard == null ? -1 : _activeWizard.GetActiveStepUniqueId(); }
        }

        public bool HasActiveWizard
        {
            get { return _activeWizard != null; }
        }

        public NordsWizardPopupManager Popup
        {
            // Created on first access and reused after that.
            get { return _wPopup ?? (_wPopup = new NordsWizardPopupManager()); }
        }

        public bool IsWizardAssistantShown
        {
            // True only while the current step's state blocks the screen.
            get
            {
                return _activeWizard != null && _activeWizard.CurrentActiveStep != null &&
                       _activeWizard.CurrentActiveStep.State.BlocksScreen;
            }
        }


        /// <summary>
        /// Raised at the end of OnStarting, but only when wizards are activated in settings.
        /// </summary>
        public static event Action Created;
        /// <summary>
        /// Raised after the active wizard or its step changes, and after every CancelWizard that
        /// succeeds.
        /// </summary>
        public event Action ActiveWizardStepsChanged;

        #region Wizard systen methods

        /// <summary>
        /// Startup order matters. Completed wizards are filtered out first, then the rest are
        /// sorted, then a saved wizard is resumed. Only if nothing is resumed does the scan below
        /// mark already-finished wizards completed and start the first startable one.
        /// </summary>
        protected override void OnStarting()
        {
            if (!AppViewBase.Instance.Settings.ActivateWizard)
                return;

            // GetComponentsInChildren also includes components on this GameObject itself.
            GetComponentsInChildren(_nonFinishedWizards);

            ErrorPopupManager.ErrorOccured += CancelByError;
            bool wizardsChanged = false;

            //проверяем текущие квесты на выполнение
            using (UserReadContext user = AppModel.ReadUser())
            {
                // The initial event lets conditions test the whole user state, not a single
                // change.
                _currentEvent.MakeInitial(user);

                //Check if wizard is already completed [AssistantComplete quest]
                for (int i = 0; i < _nonFinishedWizards.Count;)
                {
                    Wizard wizard = _nonFinishedWizards[i];

                    UserQuestDataWizard wizardData = user.RawGameData.QuestData.WizardData;
                    // Completed wizards are stored as id plus 4. For example, wizard 2 counts as
                    // completed when the list contains 6.
                    bool wizardIsCompleted = wizardData != null && wizardData.CompletedWizards != null &&
                                             wizardData.CompletedWizards.Contains(wizard.Id + 4);

                    if (wizardIsCompleted)
                        _nonFinishedWizards.RemoveFastAt(i);
                    else
                        i++;
                }

                // Sorting after filtering makes the start loop below follow SortMethod order.
                _nonFinishedWizards.Sort(Wizard.SortMethod);

                // Disposing resets the event once startup checks are over.
                using (_currentEvent)
                {

                    if (TryLoadWizardLocalData())
                    {
                        wizardsChanged = true;
                        TryPreventFormOpening();
                    }
                    else
                    {
                        for (int i = 0; i < _nonFinishedWizards.Count;)
                        {
                            Wizard wizard = _nonFinishedWizards[i];
                            // A wizard whose finish condition already holds is recorded as
                            // completed without ever running.
                            if (wizard.IsFinishedByCondition(_currentEvent))
                            {
                                _nonFinishedWizards.RemoveFastAt(i);
                                new AddCompletedWizardCmd(new WizardKindId[] {(WizardKindId) (wizard.Id + 4)})
                                    .Execute();
                            }
                            else if (_activeWizard == null && wizard.TryStart(_currentEvent, true))
                            {
                                if (wizard.RemoveAfterStart)
                                    _nonFinishedWizards.RemoveFastAt(i);

                                _activeWizard = wizard;
                                wizardsChanged = true;
                                CheckSteps();

                                TryPreventFormOpening();
                                break;
                            }
                            else
                            {
                                ++i;
                            }
                        }
                    }
                }
            }

            // Listeners are notified only after all startup work, including any wizard start.
            if (Created != null)
                Created();
            if (wizardsChanged && ActiveWizardStepsChanged != null)
                ActiveWizardStepsChanged();
        }

        protected void OnEnable()
        {
            if (AppViewBase.Instance.Settings.ActivateWizard)
                Subscribe();
        }

        /// <summary>
        /// The null checks let OnDisable run during teardown, when the view or its settings may
        /// already be gone.
        /// </summary>
        protected void OnDisable()
        {
            if (AppViewBase.Instance != null && AppViewBase.Instance.Settings != null &&
                AppViewBase.Instance.Settings.ActivateWizard)
                Unsubscribe();
        }

        private void CancelByError()
        {
            CancelWizard(true);
        }

        /// <summary>
        /// If ForceCancel refuses, nothing else changes, but the auto-start hold has already been
        /// reset. CancelByError passes true, which blocks later auto-starts of skip-affected
        /// wizards.
        /// </summary>
        public void CancelWizard(bool rememberCancelling)
        {
            ResetAutoStartRestriction();

            if (_activeWizard == null)
                return;

            if (!_activeWizard.ForceCancel())
                return;

            _wizardWasCancelled = rememberCancelling;

            // For wizards listed in WizardsForFinishBySkip, cancelling counts as finishing: the
            // wizard is marked completed and its saved record is deleted.
            if (WizardsForFinishBySkip.Count != 0 && WizardsForFinishBySkip.Contains(_activeWizard.Id))
                OnWizardFinished();
            else
                _activeWizard = null;

            if (ActiveWizardStepsChanged != null)
                ActiveWizardStepsChanged();
        }

        /// <summary>
        /// Acts only when activeStepId matches the current step's unique id. It then runs Check
        /// with an explicit-call event.
        /// </summary>
        public void MakeExplicitCall(int activeStepId)
        {
            if (_activeWizard == null || _activeWizard.CurrentActiveStep == null ||
                ActiveWizardStepId != activeStepId)
                return;
            _currentEvent.MakeExplicitCall();
            using (_currentEvent)
                Check();
        }

        /// <summary>
        /// Forces the active wizard onto the given step. The convertToSimpleId flag is passed
        /// through unchanged.
        /// </summary>
        public void MakeForceStepCall(int requiredStepid, bool convertToSimpleId)
        {
            if (_activeWizard == null) return;
            _activeWizard.ForceStepSet(requiredStepid, convertToSimpleId);
            if (ActiveWizardStepsChanged != null)
                ActiveWizardStepsChanged();
        }

        /// <summary>
        /// Order per pass: finish the active wizard, start a candidate, advance steps, saving
        /// progress when a step changed. A cancel is tried only when none of these changed
        /// anything.
        /// </summary>
        private bool TryCheck()
        {
            bool wizardsChanged = false;

            // check active wizards for ending
            wizardsChanged |= CheckActiveWizardsForEnd();

            // check new wizards for start
            wizardsChanged |= CheckWizardsForStart();

            bool stepChanged = CheckSteps();
            if (stepChanged)
                SaveWizardLocalData();
            wizardsChanged |= stepChanged;

            if (!wizardsChanged)
                wizardsChanged |= CheckActiveWizardForCancel();

            return wizardsChanged;
        }

        /// <summary>
        /// The first pass uses the triggering event. If it changed anything, the event is rebuilt
        /// as an initial snapshot. Without a given user, TryCheck then repeats until stable, and an
        /// eleventh pass that still reports a change throws. With a given user the event is only
        /// rebuilt.
        /// </summary>
        private void Check(UserReadContext currentUser = null)
        {
            if (!TryCheck())
                return;

            _currentEvent.Reset();

            if (currentUser != null)
                _currentEvent.MakeInitial(currentUser);
            else
            {
                using (currentUser = AppModel.ReadUserOrUseCurrent())
                {
                    _currentEvent.MakeInitial(currentUser);
                    int iterations = 0;
                    while (TryCheck())
                    {
                        if ((iterations = iterations + 1) > 10)
                        {
                            throw new InvalidOperationException();
                        }
                    }
                }
            }

            if (ActiveWizardStepsChanged != null)
                ActiveWizardStepsChanged();
        }

        /// <summary>
        /// Returns false when no wizard is active, and otherwise the wizard's own step result for
        /// the current event.
        /// </summary>
        private bool CheckSteps()
        {
            if (_activeWizard == null)
                return false;
            return _activeWizard.CheckSteps(_currentEvent);
        }

        private bool CheckActiveWizardForCancel()
        {
            if (_activeWizard == null)
                return false;

            // SaveWizardLocalData runs before the wizard is cleared, so a resume point can still
            // be written for it.
            if (_activeWizard.TryCancel(_currentEvent))
            {
                SaveWizardLocalData();
                _activeWizard = null;
                return true;
            }

            return false;
        }

        private bool CheckActiveWizardsForEnd()
        {
            if (_activeWizard == null)
                return false;

            // A wizard whose finish condition holds is recorded as completed through
            // OnWizardFinished.
            if (_activeWizard.TryFinish(_currentEvent))
            {
                OnWizardFinished();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true at the first candidate whose TryStart succeeds, after making it active and
        /// saving progress. With a wizard already active, only WizardWithForceStart is tried, and
        /// only if the active wizard is not immutable.
        /// </summary>
        private bool CheckWizardsForStart()
        {
            for (int i = 0; i < _nonFinishedWizards.Count; i++)
            {
                Wizard wizard = _nonFinishedWizards[i];
                if (_activeWizard != null &&
                    (ImmutableWizards.Contains(_activeWizard.Id) || wizard.Id != WizardWithForceStart))
                    continue;

                if (_wizardWasCancelled && wizard.AffectedByUserSkip)
                    continue;

                if (wizard.TryStart(_currentEvent, false))
                {
                    OnWizardStarting(wizard);
                    SaveWizardLocalData();

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Marks the wizard completed using id plus 4, deletes the saved record, drops the wizard
        /// from the candidates and re-sorts them. After this no wizard is active.
        /// </summary>
        private void OnWizardFinished()
        {
            if (_activeWizard == null)
                return;

            new AddCompletedWizardCmd(new[] {(WizardKindId) (_activeWizard.Id + 4)}).Execute();
            RemoveWizardLocalData();

            _nonFinishedWizards.RemoveFast(_activeWizard);
            _nonFinishedWizards.Sort(Wizard.SortMethod);
            _activeWizard = null;
        }

        /// <summary>
        /// Removes the new wizard from the candidates when RemoveAfterStart is set, force-cancels
        /// any running wizard, then activates the new one.
        /// </summary>
        private void OnWizardStarting(Wizard w)
        {
            if (w.RemoveAfterStart)
            {
                _nonFinishedWizards.RemoveFast(w);
                _nonFinishedWizards.Sort(Wizard.SortMethod);
            }

            if (_activeWizard != null)
                _activeWizard.ForceCancel();

            w.Activate();
            _activeWizard = w;
        }

        #endregion

        #region State changed methods

        /// <summary>
        /// This and the handlers below share one pattern. Each loads the single reusable event with
        /// its change and runs Check, and the using block resets the event afterwards.
        /// </summary>
        private void OnTechChanged(UserReadContext user, SceneObject so)
        {
            _currentEvent.Make(user, so);
            using (_currentEvent)
                Check();
        }

        private void OnBuildingChanged(UserReadContext user, SceneObject so)
        {
            _currentEvent.Make(user, so);
            using (_currentEvent)
                Check();
        }

        private void OnFormStateChanged(IFormState formState)
        {
            _currentEvent.Make(formState);
            using (_currentEvent)
                Check();
        }

        private void OnMapStateChanged()
        {
            // The flag passed is the negation of SectorActive, so the Map state is on while the
            // sector view is not active.
            _currentEvent.Make(Event.StateType.Map, !AppViewModel.MainScene.Context.SectorActive.Value);
            using (_currentEvent)
                Check();
        }

        private void OnPopupChanged(IPopupState popupState)
        {
            _currentEvent.Make(popupState);
            using (_currentEvent)
                Check();
        }

        private void OnQuestStateChanged(UserReadContext user, QuestState questState)
        {
            _currentEvent.Make(user, questState);
            using (_currentEvent)
                Check();
        }

        private void FormsChainChanged()
        {
            _currentEvent.Make(Event.StateType.FormsChain, AppViewModel.Forms.FormsChainOpened.Value);
            using (_currentEvent)
                Check();
        }

        private void OnSceneChanged()
        {
            _currentEvent.Make();
            using (_currentEvent)
                Check();
        }

        #endregion

        /// <summary>
        /// Detaches the error handler that OnStarting attached.
        /// </summary>
        protected override void OnDestroying()
        {
            ErrorPopupManager.ErrorOccured -= CancelByError;
            base.OnDestroying();
        }

        /// <summary>
        /// Holds one change at a time, tagged by _type. The codes are 0 scene object, 1 quest, 2
        /// form, 3 popup, 4 initial snapshot, 5 explicit call, 6 map, 7 forms chain, 8 scene
        /// change, and -1 after Reset. Every Make resets first, so no field leaks from the previous
        /// event.
        /// </summary>
        internal class Event : IDisposable
        {
            public enum StateType
            {
                FormsChain,
                Map
            }

            private int _type;
            private UserReadContext _user;
            private SceneObject _sceneObject;
            private QuestState _quest;
            private IFormState _form;
            private IPopupState _popup;
            private bool _enabled;
            private StateType _stateType;
            /// <summary>
            /// Every GetValues method clears and refills this list and returns the same instance. A
            /// returned sequence is valid only until the next GetValues call.
            /// </summary>
            private readonly List<int> _statesCache = new List<int>();

            /// <summary>
            /// Implemented explicitly so handlers can wrap their processing in using blocks.
            /// </summary>
            void IDisposable.Dispose()
            {
                Reset();
            }

            public void Make(UserReadContext user, SceneObject sceneObject)
            {
                Reset();
                _type = 0;
                _user = user;
                _sceneObject = sceneObject;
            }

            public void Make(UserReadContext user, QuestState quest)
            {
                Reset();
                _type = 1;
                _user = user;
                _quest = quest;
            }

            public void Make(IFormState form)
            {
                Reset();
                _type = 2;
                _form = form;
            }

            public void Make(IPopupState popup)
            {
                Reset();
                _type = 3;
                _popup = popup;
            }

            /// <summary>
            /// Reset does not clear _stateType or _enabled, but they are read only for codes 6 and
            /// 7, and this method always sets both.
            /// </summary>
            public void Make(StateType stateType, bool state)
            {
                Reset();

                switch (stateType)
                {
                    case StateType.FormsChain:
                        _type = 7;
                        break;
                    case StateType.Map:
                        _type = 6;
                        break;
                }

                _stateType = stateType;
                _enabled = state;
            }

            public void Make()
            {
                Reset();
                _type = 8;
            }

            public void MakeExplicitCall()
            {
                Reset();
                _type = 5;
            }

            public void MakeInitial(UserReadContext user)
            {
                Reset();
                _type = 4;
                _user = user;
            }

            /// <summary>
            /// For the initial snapshot, each piece of user state is offered to the condition
            /// separately, and the first match returns true. For codes 0 to 8 other than 4, the
            /// single change's values are tested. After a Reset the result is false.
            /// </summary>
            public bool AppliesTo(WizardCondition condition)
            {
                if (_type == 4)
                {
                    foreach (QuestState qs in _user.Quests.OpenedStates)
                        if (condition.IsApplies(GetInitialValues(qs)))
                            return true;

                    // Completed fluent quest ids are offset by 200000 before GetInitialValues(int)
                    // is called.
                    foreach (int id in _user.Quests.CompletedFluentQuests)
                        if (condition.IsApplies(GetInitialValues(id + 200000)))
                            return true;

                    if (condition.IsApplies(GetInitialValues()))
                        return true;

                    foreach (SceneObject so in _user.Sector.Buildings)
                        if (condition.IsApplies(GetValues(so)))
                            return true;

                    foreach (SceneObject so in _user.Technologies.Get())
                        if (condition.IsApplies(GetValues(so)))
                            return true;

                    if (_user.RawGameData.QuestData != null && _user.RawGameData.QuestData.WizardData != null)
                    {
                        foreach (int id in _user.RawGameData.QuestData.WizardData.CompletedWizards)
                        {
                            // Stored ids carry the plus-4 offset, and
                            // GetInitialValuesForFinishedWizards subtracts it again.
                            if (condition.IsApplies(GetInitialValuesForFinishedWizards(id)))
                                return true;
                        }
                    }

                    if (_user.Technologies.DiscoveringTechnology != null &&
                        condition.IsApplies(GetValues(_user.Technologies.DiscoveringTechnology)))
                        return true;
                }
                else if (_type >= 0 && _type <= 8)
                    return condition.IsApplies(GetConditionValues());

                return false;
            }

            public void Reset()
            {
                _type = -1;
                _user = null;
                _sceneObject = null;
                _quest = null;
                _form = null;
                _popup = null;
                _statesCache.Clear();
            }

            /// <summary>
            /// Returns null for codes 4 and -1, which AppliesTo never routes here.
            /// </summary>
            private IEnumerable<int> GetConditionValues()
            {
                switch (_type)
                {
                    case 0:
                        return GetValues(_sceneObject);
                    case 1:
                        return GetValues(_quest);
                    case 2:
                        return GetValues(_form);
                    case 3:
                        return GetValues(_popup);
                    case 5:
                        return GetValuesForExplicitCall();
                    case 6:
                    case 7:
                        return GetValues();
                    case 8:
                        return GetSceneValues();
                }
                return null;
            }

            /// <summary>
            /// Example: a finished building of type 12 at level 3 yields CompletedBuilding, 12, 3.
            /// A building still under construction leads with PendingBuilding instead.
            /// </summary>
            private IEnumerable<int> GetValues(SceneObject so)
            {
                _statesCache.Clear();
                _statesCache.Add(so.ConstructionInfo.IsInProgress ? (int) WizardCondition.ValueType.PendingBuilding : (int) WizardCondition.ValueType.CompletedBuilding);
                _statesCache.Add(so.TypeId);
                _statesCache.Add(so.Level);

                return _statesCache;
            }

            /// <summary>
            /// Gives the open or closed marker and the form type. An opened form of a listed type
            /// gets one more value: quest prototype id, technology type, building type, slot kind,
            /// or the user info tab.
            /// </summary>
            private IEnumerable<int> GetValues(IFormState fs)
            {
                _statesCache.Clear();

                _statesCache.Add(fs.IsOpened ? (int) WizardCondition.ValueType.OpenedForm : (int) WizardCondition.ValueType.ClosedForm);
                _statesCache.Add((int) fs.Type);

                if (fs.IsOpened)
                {
                    switch (fs.Type)
                    {
                        case FormType.QuestInfoForm:
                            QuestInfoContext.State state1 = fs.CurrentContextState as QuestInfoContext.State;
                            if (state1 != null)
                            {
                                // A form event carries no user, so each case opens its own read
                                // context.
                                using (UserReadContext user = AppModel.ReadUser())
                                {
                                    if (!state1.QuestState.IsNull)
                                        _statesCache.Add(state1.QuestState.Get(user).PrototypeId);
                                }
                            }
                            break;
                        case FormType.TechInfoForm:
                            TechInfoContext.State state2 = fs.CurrentContextState as TechInfoContext.State;
                            if (state2 != null)
                            {
                                using (UserReadContext user = AppModel.ReadUser())
                                    _statesCache.Add(state2.SceneObjectRef.Get(user).TypeId);
                            }
                            break;
                        case FormType.BuildingInfoForm:
                            BuildingInfoContext.State state3 = fs.CurrentContextState as BuildingInfoContext.State;
                            if (state3 != null)
                            {
                                using (UserReadContext user = AppModel.ReadUser())
                                    _statesCache.Add(state3.ObjectRef.Get(user).TypeId);
                            }
                            break;
                        case FormType.BuildingShopForm:
                            BuildingShopContext.State bsState = fs.CurrentContextState as BuildingShopContext.State;
                            if (bsState != null)
                            {
                                SlotInfo slotInfo =
                                    StaticData.Current.SlotData.Slots.Find(s => s.Id == bsState.SlotId);
                                // An unknown slot id yields SlotKindId.Undefined rather than
                                // failing.
                                _statesCache.Add(slotInfo != null
                                    ? (int) slotInfo.KindId
                                    : (int) SlotKindId.Undefined);
                            }
                            break;
                        case FormType.CurrentUserInfoForm:
                            var state = fs.CurrentContextState as NordsUserInfoContext.State;
                            if (state != null)
                            {
                                _statesCache.Add((int) state.TabToOpen);
                            }
                            break;
                    }
                }

                return _statesCache;
            }

            private IEnumerable<int> GetValues(IPopupState ps)
            {
                _statesCache.Clear();
                // Opened and closed popups get different leading codes, 4 and 5, followed by the
                // popup type.
                _statesCache.Add(ps.IsOpened ? 4 : 5);
                _statesCache.Add((int) ps.Type);

                return _statesCache;
            }

            /// <summary>
            /// Uses _user, which only the quest overload of Make sets. Quests in the completed
            /// fluent list lead with CompletedFluentQuest. Other quests lead with StartedQuest when
            /// their state is 0 or InProgress, and with ExplicitReward otherwise. The prototype id
            /// follows.
            /// </summary>
            private IEnumerable<int> GetValues(QuestState qs)
            {
                _statesCache.Clear();

                bool isCompletedFluentQuest = false;
                foreach (int id in _user.Quests.CompletedFluentQuests)
                    if (id == qs.QuestId)
                        isCompletedFluentQuest = true;

                if (isCompletedFluentQuest)
                    _statesCache.Add((int) WizardCondition.ValueType.CompletedFluentQuest);
                else
                    _statesCache.Add(qs.StateId == 0 || qs.StateId == QuestStateId.InProgress
                        ? (int) WizardCondition.ValueType.StartedQuest
                        : (int) WizardCondition.ValueType.ExplicitReward);

                _statesCache.Add(qs.PrototypeId);

                return _statesCache;
            }

            private IEnumerable<int> GetValuesForExplicitCall()
            {
                _statesCache.Clear();
                _statesCache.Add((int) WizardCondition.ValueType.ExplicitCall);
                return _statesCache;
            }

            private IEnumerable<int> GetValues()
            {
                _statesCache.Clear();

                switch (_stateType)
                {
                    case StateType.FormsChain:
                        _statesCache.Add((int) WizardCondition.ValueType.FormsChain);
                        break;
                    case StateType.Map:
                        _statesCache.Add((int) WizardCondition.ValueType.Map);
                        break;
                }

                // The leading kind value is followed by StateOn or StateOff.
                _statesCache.Add(_enabled ? (int) WizardCondition.ValueType.StateOn : (int) WizardCondition.ValueType.StateOff);
                return _statesCache;
            }

            private IEnumerable<int> GetInitialValues()
            {
                _statesCache.Clear();
                _statesCache.Add((int) WizardCondition.ValueType.UserLoginComplete);
                // Appends 1 when a form is currently shown and 0 otherwise.
                _statesCache.Add(AppViewModel.Forms.CurrentForm != null ? 1 : 0);
                return _statesCache;
            }

            private IEnumerable<int> GetSceneValues()
            {
                _statesCache.Clear();
                _statesCache.Add((int) WizardCondition.ValueType.ChangedScene);
                // The second value is the current scene id cast to int.
                _statesCache.Add((int) AppViewModel.CurrentScene);
                return _statesCache;
            }

            private IEnumerable<int> GetInitialValuesForFinishedWizards(int id)
            {
                _statesCache.Clear();
                _statesCache.Add((int) WizardCondition.ValueType.FinishedWizard);
                // Removes the plus-4 offset, so conditions see the plain wizard id.
                _statesCache.Add(id - 4);
                return _statesCache;
            }

            /// <summary>
            /// Leading code 8, then the quest prototype id and its state id.
            /// </summary>
            private IEnumerable<int> GetInitialValues(QuestState qs)
            {
                _statesCache.Clear();
                _statesCache.Add(8);
                _statesCache.Add(qs.PrototypeId);
                _statesCache.Add((int) qs.StateId);
                return _statesCache;
            }

            /// <summary>
            /// Same layout as the overload above, but the state slot holds 9. Callers pass ids
            /// already offset by 200000.
            /// </summary>
            private IEnumerable<int> GetInitialValues(int completedQuestPrototypeId)
            {
                _statesCache.Clear();
                _statesCache.Add(8);
                _statesCache.Add(completedQuestPrototypeId);
                _statesCache.Add(9);
                return _statesCache;
            }
        }
    }
}
