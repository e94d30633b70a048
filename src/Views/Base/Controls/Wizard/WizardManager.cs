/*
 * Runs the tutorial wizards for the current user. On start it gathers the Wizard components under
 * this object, drops those the saved game lists as completed and sorts the rest by priority. It
 * then either resumes a wizard saved in local settings or starts the first one whose conditions
 * hold. After that, each model and view notification it subscribes to is packed into the one
 * shared Event, and Check runs the active wizard's finish, step and cancel tests and the waiting
 * wizards' start tests against it until nothing changes. At most one wizard is active at a time,
 * and its id and step are saved at resume points so a later session can continue it. Event turns
 * each notification into a short list of integers that WizardCondition objects match against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.ViewModel.Base.Common.Navigation;
using UnityEngine;
using Assets.Dependencies.Utility;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Tracking;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Nords.Controls.Wizard;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Base.Forms.BuildingShop;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Base.Forms.TechInfo;
using Assets.ViewModel.Base.Forms.UnitInfo;
using Assets.ViewModel.Base.Forms.VipStatus;
using Assets.ViewModel.Nords.Forms.UserInfo;

namespace Assets.Views.Base.Controls.Wizard
{
	/// <summary>
	/// Main class responsible for all tutorial logic.
	/// </summary>
	public class WizardManager : SingletonBehavior<WizardManager>
    {
        /// <summary>
        /// Local settings key for resume progress: written by SaveWizardLocalData, read by
        /// TryLoadWizardLocalData, and deleted when a wizard finishes or a loading scene loads.
        /// </summary>
        private const string StoredWizardKey = "StoredWizardKey";

        /// <summary>
        /// Specify indexes (starting from 0) of all wizards in list collection that are sequential and should start only after previous complete.
        /// All that wizard must be prestored to list before.
        /// </summary>
		[WizardEnumsHelpers.WizardIdAsIntAttribute]
	    public List<int> ImmutableWizards;

        /// <summary>
        /// Specify indexes (starting from 0) of all wizards in list collection that are should finish if user skip step.
        /// All that wizard must be prestored to list before.
        /// </summary>
		[WizardEnumsHelpers.WizardIdAsIntAttribute]
        public List<int> WizardsForFinishBySkip;

		/// <summary>
		/// While another wizard is active, CheckWizardsForStart considers only the wizard with this
		/// id, and only when the active one is not listed in ImmutableWizards.
		/// </summary>
		[Space(2)]
		[WizardEnumsHelpers.WizardIdAsIntAttribute]
	    [Header("Wizard with force start")]
		public int WizardWithForceStart;

        /// <summary>
        /// Raised at the end of OnStarting; never raised when wizards are turned off in app
        /// settings, because OnStarting returns first.
        /// </summary>
        public static event Action Created;
        /// <summary>
        /// Raised when a check pass changed something, on a successful cancel, on a forced step,
        /// and after startup when a wizard started or resumed.
        /// </summary>
        public event Action ActiveWizardStepsChanged;

        #region ------------ serialized fields ------------

	    /// <summary>
	    /// Wizards not yet completed, kept in Wizard.SortMethod order. The active wizard may still
	    /// be in it, depending on RemoveAfterStart and on how it was started.
	    /// </summary>
	    private readonly List<Wizard> _nonFinishedWizards = new List<Wizard>();
        /// <summary>
        /// The single running wizard, or null when none runs.
        /// </summary>
        private Wizard _activeWizard;
        private NordsWizardPopupManager _wPopup;
        /// <summary>
        /// Set once a cancel succeeds; from then on this instance never starts wizards marked
        /// AffectedByUserSkip.
        /// </summary>
        private bool _wizardWasCancelled = false;
        /// <summary>
        /// Cached user level, updated by OnLevelChanged and compared with each wizard's
        /// ConstrainedByLevel.
        /// </summary>
        private int _userLevel;
        #endregion ------------ serialized fields ------------

        /// <summary>
        /// Reused for every notification: a handler fills it with a Make overload and checks inside
        /// a using block, so Dispose resets it and drops the references it held.
        /// </summary>
        readonly Event _currentEvent = new Event();

        #region Working with local data
        protected bool TryLoadWizardLocalData()
        {
            // The stored value has the shape written by SaveWizardLocalData, e.g. "3#12#1001" for
            // wizard 3, step 12, user 1001.
            string storedData = AppModel.Settings.Local.GetString(StoredWizardKey);
            if (string.IsNullOrEmpty(storedData))
            {
                return false;
            }
            string[] parts = storedData.Split('#');

            if (parts.Length == 0) return false;
            int wId, sId;
            long userId;

            int.TryParse(parts[0], out wId);
            int.TryParse(parts[1], out sId);
            long.TryParse(parts[2], out userId);

            // Progress saved under a different user id is ignored, so another account on the same
            // device never resumes it.
            bool isStoredParamsCorrect = (wId >= 0) && (sId >= 0) && (userId == AppModel.UserId);

            if (!isStoredParamsCorrect) return false;

            // Only a wizard still in the waiting list can be resumed; OnStarting has already
            // removed completed ones before calling this.
            Wizard wizard = _nonFinishedWizards.FirstOrDefault(x => x.Id == wId);
            if (wizard == null) return false;


            // Force-starts at the stored step instead of the first one. The resume counts only if
            // the wizard reports Running afterwards.
            wizard.TryForceStart(_currentEvent, sId, false);
            if (!wizard.Running)
            {
                return false;
            }

            // Taken out of the waiting list so CheckWizardsForStart cannot offer it again while it
            // is active.
            _nonFinishedWizards.RemoveFast(wizard);
            _activeWizard = wizard;
            // Lets the resumed wizard move on at once if the current event already satisfies its
            // step.
            CheckSteps();
            return true;
        }

        protected void RemoveWizardLocalData()
        {
            // The key is deleted and saved in one go, so a finished wizard or a loading scene
            // leaves no progress behind to resume.
            AppModel.Settings.Local.DeleteKey(StoredWizardKey);
            AppModel.Settings.Local.Save();
        }

        protected void SaveWizardLocalData()
        {
            // Nothing is written without a current step, and nothing is written at steps that are
            // not resume points; in those cases the last saved point stays.
            if (_activeWizard == null || _activeWizard.CurrentActiveStep == null)
                return;

            if (!_activeWizard.IsResumePoint)
                return;

            StringBuilder sb = new StringBuilder();
            sb.Append(_activeWizard.Id);
            sb.Append("#");
            sb.Append(_activeWizard.CurrentActiveStep.Id);
            sb.Append("#");
            sb.Append(AppModel.UserId);

            AppModel.Settings.Local.SetString(StoredWizardKey, sb.ToString());
            AppModel.Settings.Local.Save();
        }

        internal string GetSoudTrack()
        {
            // Returns an empty string when there is no active wizard or no current step.
            return _activeWizard == null || _activeWizard.CurrentActiveStep == null ? string.Empty : _activeWizard.CurrentActiveStep.GetSounTrackName();
        }
        #endregion

        #region Unity Messages

        // ReSharper disable once UnusedMember.Local
        protected void OnLevelWasLoaded(int levelIndex)
        {
            // The level index is cast straight to SceneId. Main scenes hook the map events;
            // loading scenes drop saved progress and remove this wizard manager.
            SceneId sceneId = (SceneId) levelIndex;
            switch ( sceneId )
            {
                case SceneId.Main:
                case SceneId.MainSync:
                    TrySubscribeSceneContext();
                    break;
                case SceneId.Loading:
                case SceneId.IntroLoading:
                    RemoveWizardLocalData();
                    // DestroyImmediate(this) removes this component only, not its game object.
                    DestroyImmediate(this);
                    break;
            }
        }

        /// <summary>
        /// Preventing main form to open
        /// </summary>
        private void TryPreventFormOpening()
        {
            // TryGetContext is given this method itself; when it returns null, nothing is
            // prevented here.
            MainSceneContext mainSceneContext = AppViewModel.MainScene.TryGetContext(TryPreventFormOpening);
            if (mainSceneContext != null)
            {
                // Stops the main scene's automatic first form from opening over a starting or
                // resumed wizard.
                mainSceneContext.AutoFirstOpening.PreventAutoStart();
            }
        }

        /// <summary>
        /// Resetting auto start restriction: can open main form.
        /// </summary>
        private void ResetAutoStartRestriction()
        {
            // Runs on every CancelWizard call, even when no wizard is active, so the automatic
            // form can open again.
            MainSceneContext mainSceneContext = AppViewModel.MainScene.TryGetContext(ResetAutoStartRestriction);
            if (mainSceneContext != null)
            {
                if (mainSceneContext.AutoFirstOpening != null)
                {
                    mainSceneContext.AutoFirstOpening.Reset();
                }
            }
        }

        protected void Subscribe()
        {
            // Model events are subscribed inside a read context that is disposed right after.
            using(UserReadContext userContext = AppModel.ReadUser())
            {
                userContext.Sector.OnBuildingFinished.Subscribe(OnBuildingChanged);
                userContext.Sector.OnBuildingsAdded.Subscribe(OnBuildingChanged);
                userContext.Sector.OnBuildingUpgradeStarted.Subscribe(OnBuildingChanged);
                userContext.Quests.QuestStateChanged.Subscribe(OnQuestStateChanged);
                userContext.Technologies.OnChanged.Subscribe(OnTechChanged);
                userContext.Experience.OnLevelChanged.Subscribe(OnLevelChanged);
            }
            AppViewModel.OnRestarting += OnRestarting;
            AppViewModel.OnSceneLoaded += OnSceneChanged;
            AppViewModel.Forms.FormsChainOpened.OnChange += FormsChainChanged;
            AppViewModel.Forms.OnFormStateChanged += OnFormStateChanged;
            // Each registered popup manager reports its popup changes to OnPopupChanged.
            foreach (PopupManager popupMgr in AppViewModel.PopupManagers)
                popupMgr.PopupChanged += OnPopupChanged;
        }

        /// <summary>
        /// Restarting game: it will be necessary to destroy wizard game object.
        /// </summary>
        private void OnRestarting()
        {
            // Destroys the whole game object, unlike the DestroyImmediate(this) used for loading
            // scenes.
            DestroyObject(gameObject);
        }

        protected void Unsubscribe()
        {
            // Model events are unsubscribed only while the model is still active; view events are
            // unsubscribed in every case.
            if (AppModel.IsActive)
            {

                using (UserReadContext userContext = AppModel.ReadUser())
                {
                    userContext.Sector.OnBuildingFinished.Unsubscribe(OnBuildingChanged);
                    userContext.Sector.OnBuildingsAdded.Unsubscribe(OnBuildingChanged);
                    userContext.Sector.OnBuildingUpgradeStarted.Unsubscribe(OnBuildingChanged);
                    userContext.Quests.QuestStateChanged.Unsubscribe(OnQuestStateChanged);
                    userContext.Technologies.OnChanged.Unsubscribe(OnTechChanged);
                    userContext.Experience.OnLevelChanged.Unsubscribe(OnLevelChanged);
                }
            }
            AppViewModel.OnRestarting -= OnRestarting;
            AppViewModel.OnSceneLoaded -= OnSceneChanged;
            AppViewModel.Forms.OnFormStateChanged -= OnFormStateChanged;
            AppViewModel.Forms.FormsChainOpened.OnChange -= FormsChainChanged;
            TryUnsubscribeMainSceneContext();
            foreach (PopupManager popupMgr in AppViewModel.PopupManagers)
                popupMgr.PopupChanged -= OnPopupChanged;
        }

        private void TrySubscribeSceneContext()
        {
            MainSceneContext mainSceneContext = AppViewModel.MainScene.TryGetContext(TrySubscribeSceneContext);
            if (mainSceneContext != null)
            {
                // Both map values feed OnMapStateChanged, which reads both of them each time
                // either one changes.
                mainSceneContext.SectorActive.OnChange += OnMapStateChanged;
                mainSceneContext.GlobalMap.GlobalMapMode.OnChange += OnMapStateChanged;
            }
        }

        private void TryUnsubscribeMainSceneContext()
        {
            MainSceneContext mainSceneContext = AppViewModel.MainScene.TryGetContext(TryUnsubscribeMainSceneContext);
            if (mainSceneContext != null)
            {
                mainSceneContext.SectorActive.OnChange -= OnMapStateChanged;
                mainSceneContext.GlobalMap.GlobalMapMode.OnChange -= OnMapStateChanged;
            }
        }
        #endregion


        #region Public interface


        public int ActiveWizardStepId
        {
            // -1 when no wizard is active; MakeExplicitCall compares its argument with this value.
            get { return _activeWizard == null ? -1 : _activeWizard.GetActiveStepUniqueId(); }
        }

        public bool HasActiveWizard
        {
            get { return _activeWizard != null; }
        }


        /// <summary>
        /// Popup manager for wizard.
        /// </summary>
		public NordsWizardPopupManager Popup
		{
			// Created lazily on first access and reused afterwards.
			get { return _wPopup ?? (_wPopup = new NordsWizardPopupManager()); }
		}


        /// <summary>
        /// Should disablr game input?
        /// </summary>
        public bool IsWizardAssistantShown
        {
            get
            {
                // True only when a current step exists and its state blocks the screen.
                return _activeWizard != null && _activeWizard.CurrentActiveStep != null &&
                       _activeWizard.CurrentActiveStep.State.BlocksScreen;
            }
        }


        /// <summary>
        /// Returns id of active wizard.
        /// </summary>
        public int ActiveWizardId
        {
            get { return _activeWizard == null ? -1 : _activeWizard.Id;}
        }
		
        /// <summary>
        /// Is called on monobehaviour start.
        /// </summary>
        protected override void OnStarting()
        {
	        // With wizards turned off, nothing is collected, no event is subscribed and Created is
	        // not raised.
	        if ( !SingletonBehavior<AppViewBase>.Instance.Settings.ActivateWizard ) return;
            // Every Wizard component on this object and its children becomes a candidate.
            GetComponentsInChildren(_nonFinishedWizards);
            // Any error popup cancels the running wizard; OnDestroying removes this handler.
            ErrorPopupManager.ErrorOccured += CancelWizard;
            bool needsToUpdateUi = false;

            using (UserReadContext userContext = AppModel.ReadUser())
            {
                _userLevel = userContext.Experience.Level;
                // The first checks use an Initial event, which matches conditions against a
                // snapshot of the whole user state.
                _currentEvent.MakeInitial(userContext);

			    // remove all already completed wizards
                for ( int i = 0; i < _nonFinishedWizards.Count;)
                {
                    Wizard wizard = _nonFinishedWizards[i];

                    UserQuestDataWizard wData = userContext.RawGameData.QuestData.WizardData;
                    // A wizard is dropped only when its id is in the saved CompletedWizards; when
                    // that data is missing, none are dropped.
                    bool haveToRemove = wData != null && wData.CompletedWizards != null &&
                                        wData.CompletedWizards.Contains(wizard.Id);

                    if ( haveToRemove )
                    {
                        // i is not advanced after a removal, so the entry now in slot i is
                        // examined next.
                        _nonFinishedWizards.RemoveFastAt(i);
                    }
                    else
                    {
                        ++i;
                    }
                }

			    // sort all wizards by priority
                _nonFinishedWizards.Sort(Wizard.SortMethod);

                // Disposing the event at the end of this block resets it while the user read
                // context is still open.
                using (_currentEvent)
                {
                    // prepare all wizards and try to launch first appropriate one
                    if (TryLoadWizardLocalData())
                    {
                        needsToUpdateUi = true;
                        TryPreventFormOpening();
                    }
                    else
                    {
                        // Reached when resuming failed. Wizards whose finish condition already
                        // holds are completed, and the first wizard able to start is started.
                        for ( int i = 0; i < _nonFinishedWizards.Count; )
                        {
                            Wizard wizard = _nonFinishedWizards[i];

                            if (wizard.IsFinishedByCondition(_currentEvent))
                            {
                                _nonFinishedWizards.RemoveFastAt(i);
                                // A wizard already finished by the current state is recorded as
                                // completed without ever being shown.
                                new AddCompletedWizardCmd((WizardKindId) wizard.Id).Execute();
                            }
                            else
                            {
                                // TryStart gets true here, while CheckWizardsForStart passes
                                // false. After the first start the loop breaks, so wizards later
                                // in priority order are not tested for finish here.
                                bool started = _activeWizard == null && wizard.TryStart(_currentEvent, true);
                                if (started)
                                {
                                    // RemoveAfterStart decides whether the started wizard leaves
                                    // the waiting list.
                                    if (wizard.RemoveAfterStart)
                                    {
                                        _nonFinishedWizards.RemoveFastAt(i);
                                    }

                                    _activeWizard = wizard;
                                    needsToUpdateUi = true;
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
            }

            if (Created != null) Created();

            // Listeners hear about steps only when a wizard actually started or resumed.
            if (needsToUpdateUi && ActiveWizardStepsChanged != null)
                ActiveWizardStepsChanged();
        }

        /// <summary>
        /// Is called when monobehaviour activated.
        /// </summary>
        protected void OnEnable()
        {
			// Subscriptions exist only when wizards are turned on, which matches the same test in
			// OnDisable.
			if ( SingletonBehavior<AppViewBase>.Instance.Settings.ActivateWizard )
				Subscribe();
        }

        /// <summary>
        /// Is called when behaviour is disabled.
        /// </summary>
        protected void OnDisable()
        {
	        // Unlike OnEnable, this checks the app view and its settings for null before reading
	        // ActivateWizard.
	        if (SingletonBehavior<AppViewBase>.Instance != null && (SingletonBehavior<AppViewBase>.Instance.Settings != null) && SingletonBehavior<AppViewBase>.Instance.Settings.ActivateWizard )
	        {
		        Unsubscribe();
	        }
        }

        /// <summary>
        /// Cancels wizard.
        /// </summary>
        public void CancelWizard()
        {
            ResetAutoStartRestriction();

            if (_activeWizard == null) return;

            // Only a cancel that the wizard accepts counts as a user skip.
            if (_activeWizard.ForceCancel())
            {
                // Prevents later starts of wizards marked AffectedByUserSkip.
                _wizardWasCancelled = true;
                new TrackUserSkippedTutorialCmd().Execute();
                // Wizards listed in WizardsForFinishBySkip are recorded as completed when skipped;
                // others are only cleared as active, with nothing recorded.
                if (WizardsForFinishBySkip.Count != 0 && WizardsForFinishBySkip.Contains(_activeWizard.Id))
                    OnWizardFinished();
                else
                    _activeWizard = null;
                if (ActiveWizardStepsChanged != null)
                    ActiveWizardStepsChanged();
            }
        }

        public void MakeExplicitCall(int activeStepId)
        {
            if (_activeWizard == null) return;
            // A call for a step that is no longer active is ignored, so a late call cannot advance
            // a different step.
            if (_activeWizard.CurrentActiveStep == null || ActiveWizardStepId != activeStepId) return;

            // The explicit-call event yields the single value 9; which steps react to it depends
            // on their conditions.
            _currentEvent.MakeExplicitCall();
            using (_currentEvent)
            {
                Check();
            }
        }

        public void MakeForceStepCall(int requiredStepid, bool convertToSimpleId)
        {
            if (_activeWizard == null) return;
            // Jumps the active wizard to the given step without running checks or saving progress;
            // listeners are still notified.
            _activeWizard.ForceStepSet(requiredStepid, convertToSimpleId);
            if (ActiveWizardStepsChanged != null)
                ActiveWizardStepsChanged();
        }
        #endregion


        /// <summary>
        /// Performs all needed checks once and tells whether anything changed.
        /// </summary>
        private bool TryCheck()
        {
            // Order matters. Finishing runs first, so a finished wizard no longer blocks starts.
            // Steps are then checked on whichever wizard is active. Cancel is tested only when
            // nothing else changed in this pass.
            bool needsCheck = false;

            // Check whether we have any wizards still run.
            needsCheck |= CheckActiveWizardsForEnd();

            // If not, check to see if we need to start a new one.
            needsCheck |= CheckWizardsForStart();

            // If some wizard still run - check if we need to change it state.
            bool stepAchanged = CheckSteps();

            if (stepAchanged)
            {
                // Progress is saved only after a step change, and SaveWizardLocalData writes only
                // at resume points.
                SaveWizardLocalData();
            }

            needsCheck |= stepAchanged;

            // If not - check to see if we need forcely cancel it.
            if (!needsCheck)
            {
                needsCheck |= CheckActiveWizardForCancel();
            }

            return needsCheck;
        }

        private void Check()
        {
            // The first pass uses the triggering event; when it changes nothing, no further pass
            // runs and listeners are not notified.
            if (!TryCheck())
            {
                return;
            }

            // After a change, the event is rebuilt as an Initial snapshot, so later passes see the
            // whole user state and not only the trigger.
            _currentEvent.Reset();

            using (UserReadContext userContext = AppModel.ReadUserOrUseCurrent())
            {
                _currentEvent.MakeInitial(userContext);

                int counter = 0;
                // Passes repeat while anything changes. The counter rises before the test, so ten
                // changing passes are allowed and the eleventh throws (counter 11 > 10).
                while (TryCheck())
                {
                    if (++counter > 10)
                    {
                        throw new InvalidOperationException();
                    }
                }
            }

            if (ActiveWizardStepsChanged != null)
                ActiveWizardStepsChanged();
        }

        private bool CheckSteps()
        {
            // False without an active wizard; otherwise reports whether the wizard moved to
            // another step.
            return _activeWizard != null && _activeWizard.CheckSteps(_currentEvent);
        }

        private bool CheckActiveWizardForCancel()
        {
            // SaveWizardLocalData reads _activeWizard, so it has to run before the field is
            // cleared.
            if (_activeWizard != null && _activeWizard.TryCancel(_currentEvent))
            {
                SaveWizardLocalData();
                _activeWizard = null;
                return true;
            }
            return false;
        }

        private bool CheckActiveWizardsForEnd()
        {
            // Nothing happens unless the active wizard reports it has finished for the current
            // event.
            if (_activeWizard == null || !_activeWizard.TryFinish(_currentEvent)) return false;
            OnWizardFinished();
            return true;
        }

        private bool CheckWizardsForStart()
        {
            for (int i = 0; i < _nonFinishedWizards.Count; ++i)
            {
                Wizard wizard = _nonFinishedWizards[i];

                // A ConstrainedByLevel of 0 or less means no limit; otherwise the wizard is
                // offered only below that level. For example, a limit of 5 skips users at level 5
                // and above.
                if ((wizard.ConstrainedByLevel > 0) && (_userLevel >= wizard.ConstrainedByLevel)) continue;
                // While a wizard runs, only WizardWithForceStart may take over, and not at all
                // when the active wizard is in ImmutableWizards.
                if (_activeWizard != null && (ImmutableWizards.Contains(_activeWizard.Id) || wizard.Id != WizardWithForceStart)) continue;
                //Do not show second wizard after first was cancelled
                if (_wizardWasCancelled && wizard.AffectedByUserSkip)
                    continue;
                // The first wizard in priority order that starts wins, and the scan stops there.
                if (wizard.TryStart(_currentEvent, false))
                {
                    // OnWizardStarting sets _activeWizard before the save, which stores that new
                    // wizard's position.
                    OnWizardStarting(wizard);
                    SaveWizardLocalData();
                    return true;
                }
            }

            return false;
        }

        private void OnWizardFinished()
        {
            if (_activeWizard == null) return;
            // Records completion before the saved progress and the list entry are removed.
            new AddCompletedWizardCmd((WizardKindId) _activeWizard.Id).Execute();

            RemoveWizardLocalData();
            _nonFinishedWizards.RemoveFast(_activeWizard);
            // Re-sorted so the list stays in SortMethod order, which the first-match start scan
            // depends on.
            _nonFinishedWizards.Sort(Wizard.SortMethod);
            _activeWizard = null;
        }

        private void OnWizardStarting(Wizard w)
        {
            if (w.RemoveAfterStart)
            {
                _nonFinishedWizards.RemoveFast(w);
                _nonFinishedWizards.Sort(Wizard.SortMethod);
            }

            // A wizard replaced by a forced start is cancelled first; the result of that cancel is
            // not checked.
            if (_activeWizard != null)
                _activeWizard.ForceCancel();

            w.Activate();

            _activeWizard = w;
        }

        private void OnTechChanged(UserReadContext user, SceneObject so)
        {
            // Technology changes use the Building event type, so they are encoded like buildings:
            // in-progress flag, type id, level. Every handler below follows the same pattern of
            // filling the shared event and checking inside a using block.
            _currentEvent.Make(user, so);

            using (_currentEvent)
            {
                Check();
            }
        }

        private void OnBuildingChanged(UserReadContext user, SceneObject so)
        {
            _currentEvent.Make(user, so);

            using (_currentEvent)
            {
                Check();
            }
        }

        private void OnFormStateChanged(IFormState formState)
        {
            _currentEvent.Make(formState);

            using (_currentEvent)
            {
                Check();
            }
        }

        private void OnMapStateChanged()
        {
            // The first flag is true when the sector view is not active; the second is true in the
            // Towers global map mode.
            _currentEvent.Make(!AppViewModel.MainScene.Context.SectorActive.Value,
                AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.Value == GlobalMapContext.GlobalMapStates.Towers);

            using (_currentEvent)
            {
                Check();
            }
        }

        private void OnPopupChanged(IPopupState popupState)
        {
            _currentEvent.Make(popupState);

            using (_currentEvent)
            {
                Check();
            }
        }

        private void OnQuestStateChanged(UserReadContext user, QuestState questState)
        {
            _currentEvent.Make(user, questState);

            using (_currentEvent)
            {
                Check();
            }
        }

        private void FormsChainChanged()
        {
            // Carries whether a forms chain is currently open.
            _currentEvent.Make(AppViewModel.Forms.FormsChainOpened.Value);

            using (_currentEvent)
            {
				Check();
            }
        }

        private void OnSceneChanged()
        {
            // Carries no data; the values are built later from AppViewModel.CurrentScene.
            _currentEvent.Make();

            using (_currentEvent)
            {
                Check();
            }
        }

        private void OnLevelChanged(UserReadContext user)
        {
            // Only the cached level changes and no check runs, so a new level limit applies from
            // the next checked event.
            _userLevel = user.Experience.Level;
        }

        protected override void OnDestroying()
        {
			// Matches the subscription made in OnStarting.
			ErrorPopupManager.ErrorOccured -= CancelWizard;
            base.OnDestroying();
        }

        #region Nested declarations

        /// <summary>
        /// Represents event that happens during game.
        /// </summary>
        internal class Event : IDisposable
        {
            #region Enum declarations

            /// <summary>
            /// Represents known event types.
            /// </summary>
            private enum Type : int
            {
                /// <summary>
                /// Build or upgrade something.
                /// </summary>
                Building = 0,

                /// <summary>
                /// Quest!
                /// </summary>
                Quest,

                /// <summary>
                /// Ui form that player saw or saw no more.
                /// </summary>
                Form,

                /// <summary>
                /// Popup that player saw or saw no more.
                /// </summary>
                Popup,

                /// <summary>
                /// First call to our state machine.
                /// </summary>
                Initial,

                /// <summary>
                /// When someone see the explicit question.
                /// </summary>
                ExplicitCall,

                /// <summary>
                /// Event is about opened or closed form chain.
                /// </summary>
                FormChain,

                /// <summary>
                /// Event is about map.
                /// </summary>
                MapState,

                /// <summary>
                /// Event is about scene.
                /// </summary>
                SceneState,

				/// <summary>
				/// Event is about wizard's state.
				/// </summary>
	            FinishedWizard
            }

            #endregion

            #region Backing fields declarations

            /// <summary>
            /// Selects which value list GetConditionValues builds; Reset sets it to -1, which
            /// matches no member.
            /// </summary>
            private Type _type;

            private UserReadContext _user;
            private SceneObject _sceneObject;
            private QuestState _quest;
            private IFormState _form;
            private IPopupState _popup;
            /// <summary>
            /// Shared by FormChain and MapState events. Reset does not clear it or
            /// _mapModeIsTowers, but every Make overload that selects those types sets them.
            /// </summary>
            private bool _enabled;

            private bool _mapModeIsTowers;

            #endregion

            #region List of values

            /// <summary>
            /// Buffer for keeping values. Collection is reused for memory economy.
            /// </summary>
            private readonly List<int> _statesCache = new List<int>();

            /// <summary>
            /// Each GetValues method clears and refills the same cached list, so a result is valid
            /// only until the next one is built. Initial and FinishedWizard return null here;
            /// AppliesTo handles Initial itself and never calls this for FinishedWizard.
            /// </summary>
            private IEnumerable<int> GetConditionValues()
            {
                switch (_type)
                {
                    case Type.Building:
                        return GetValues(_sceneObject);
                    case Type.Quest:
                        return GetValues(_quest);
                    case Type.Form:
                        return GetValues(_form);
                    case Type.Popup:
                        return GetValues(_popup);
                    case Type.ExplicitCall:
                        return GetValuesForExplicitCall();
                    case Type.FormChain:
                        return GetValuesForFormChain();
                    case Type.MapState:
                        return GetValuesForMap();
                    case Type.SceneState:
                        return GetSceneValues();
                    default:
                        return null;
                }
            }

			/// <summary>
			/// Create collection value for technology.
			/// </summary>
			private IEnumerable<int> GetValues(TechnologyTypeId te)
	        {
				// Technology values are in-progress flag, type id and level; a technology the user
				// lacks gives [0, type id, 0].
				_statesCache.Clear();
				SceneObject technology = _user.Technologies.Get().FirstOrDefault((SceneObject t) => t.TypeId == (int)te);
				int level = technology == null ? 0 : technology.Level;
				bool inProgress = technology != null && technology.InProgress;
				_statesCache.Add(inProgress ? 1 : 0);
				_statesCache.Add((int)te);
				_statesCache.Add(level);
				return _statesCache;
			}

            /// <summary>
            /// Create collection value for scene object.
            /// </summary>
            private IEnumerable<int> GetValues(SceneObject so)
            {
                _statesCache.Clear();
                // Building values are 1 or 0 for construction in progress, then type id, then
                // level.
                _statesCache.Add(so.ConstructionInfo.IsInProgress ? 1 : 0);
                _statesCache.Add(so.TypeId);
                _statesCache.Add(so.Level);
                return _statesCache;
            }

            /// <summary>
            /// Create collection value for form.
            /// </summary>
            private IEnumerable<int> GetValues(IFormState fs)
            {
                _statesCache.Clear();
                // Forms lead with 2 when opened and 3 when closed, followed by the form type; only
                // opened forms of the types below get a third value.
                _statesCache.Add(fs.IsOpened ? 2 : 3);
                _statesCache.Add((int)fs.Type);
                if (fs.IsOpened)
                {
                    QuestInfoContext.State qis;
                    TechInfoContext.State tis;
                    BuildingInfoContext.State bis;

                    switch (fs.Type)
                    {
                        case FormType.QuestInfoForm:
                            qis = fs.CurrentContextState as QuestInfoContext.State;
                            if (qis != null)
                            {
                                using (UserReadContext read = AppModel.ReadUser())
                                {
                                    // Quest info adds the quest's prototype id only when the quest
                                    // reference is not null.
                                    if (!qis.QuestState.IsNull)
                                        _statesCache.Add(qis.QuestState.Get(read).PrototypeId);
                                }
                            }
                            break;
                        case FormType.TechInfoForm:
                            tis = fs.CurrentContextState as TechInfoContext.State;
                            if (tis != null)
                            {
                                using (UserReadContext read = AppModel.ReadUser())
                                {
                                    _statesCache.Add(tis.SceneObjectRef.Get(read).TypeId);
                                }
                            }
                            break;
                        case FormType.BuildingInfoForm:
                            bis = fs.CurrentContextState as BuildingInfoContext.State;
                            if (bis != null)
                            {
                                using (UserReadContext read = AppModel.ReadUser())
                                {
                                    _statesCache.Add(bis.ObjectRef.Get(read).TypeId);
                                }
                            }
                            break;
                        case FormType.BuildingShopForm:
                        {
                            BuildingShopContext.State bsState = fs.CurrentContextState as BuildingShopContext.State;
                            if (bsState == null)
                            {
                                break;
                            }
                            SlotInfo slot = StaticData.Current.SlotData.Slots.Find(s => s.Id == bsState.SlotId);
                            // Adds -1 when no static slot has the shop's slot id.
                            _statesCache.Add(slot == null ? -1 : (int)slot.KindId);
                            break;
                        }
						case FormType.UnitInfoForm:
				            UnitInfoContext.State uis = fs.CurrentContextState as UnitInfoContext.State;
				            // Unit info adds the unit type id only when a unit type is set.
				            if (uis != null && uis.UnitType != null)
				            {
					            _statesCache.Add(uis.UnitType.Id);
				            }
							break;
						case FormType.CurrentUserInfoForm:
				            NordsUserInfoContext.State nusis = fs.CurrentContextState as NordsUserInfoContext.State;
				            if (nusis != null)
				            {
					            // User info and VIP status forms add the tab they open on.
					            _statesCache.Add((int)nusis.TabToOpen);
				            }
				            break;
						case FormType.VipStatusForm:
				            VipStatusContext.State vss = fs.CurrentContextState as VipStatusContext.State;
				            if (vss != null)
				            {
					            _statesCache.Add((int)vss.TabToOpen);
				            }
				            break;
					}
                }
                return _statesCache;
            }

            /// <summary>
            /// Create collection value for popup.
            /// </summary>
            private IEnumerable<int> GetValues(IPopupState ps)
            {
                _statesCache.Clear();
                // Popups lead with 4 when opened and 5 when closed, followed by the popup type.
                _statesCache.Add(ps.IsOpened ? 4 : 5);
                _statesCache.Add((int)ps.Type);
                return _statesCache;
            }

            /// <summary>
            /// Create collection value for quest.
            /// </summary>
            private IEnumerable<int> GetValues(QuestState qs)
            {
                _statesCache.Clear();

                bool regularQuestCompleted = false;

                // A quest in CompletedFluentQuests counts as Completed whatever its state;
                // otherwise New and InProgress read as Opened and every other state as Closed.
                foreach (int q in _user.Quests.CompletedFluentQuests)
                {
                    if (q == qs.QuestId)
                    {
                        regularQuestCompleted = true;
                    }
                }

                if (regularQuestCompleted)
                {
                    _statesCache.Add((int) StateIdForWizards.Completed);
                }
                else
                {
                    _statesCache.Add(qs.StateId == QuestStateId.New || qs.StateId == QuestStateId.InProgress ? (int) StateIdForWizards.Opened : (int) StateIdForWizards.Closed);
                }
                _statesCache.Add(qs.PrototypeId);
                return _statesCache;
            }

            /// <summary>
            /// Create collection value for explicit call.
            /// </summary>
            private IEnumerable<int> GetValuesForExplicitCall()
            {
                _statesCache.Clear();
                // Explicit calls yield only the value 9.
                _statesCache.Add(9);
                return _statesCache;
            }

            private IEnumerable<int> GetValuesForFormChain()
            {
                _statesCache.Clear();
                // Form chain values are 11, then 1 if a chain is open or 0 otherwise.
                _statesCache.Add(11);
                _statesCache.Add(_enabled ? 1 : 0);
                return _statesCache;
            }

            private IEnumerable<int> GetValuesForMap()
            {
                _statesCache.Clear();
                // Map values are 10, then the not-in-sector flag, then the Towers flag, each as 1
                // or 0.
                _statesCache.Add(10);
                _statesCache.Add(_enabled ? 1 : 0);
                _statesCache.Add(_mapModeIsTowers ? 1 : 0);
                return _statesCache;
            }

            /// <summary>
            /// Create initial collection value for current form.
            /// </summary>
            private IEnumerable<int> GetInitialValues()
            {
                _statesCache.Clear();
                // Leads with the Completed state id, then 1 when a form is currently shown or 0
                // otherwise.
                _statesCache.Add((int) StateIdForWizards.Completed);
                _statesCache.Add(AppViewModel.Forms.CurrentForm == null ? 0 : 1);
                return _statesCache;
            }

            private IEnumerable<int> GetSceneValues()
            {
                _statesCache.Clear();
                // Scene values are 13, then the current scene id.
                _statesCache.Add(13);
                _statesCache.Add((int) AppViewModel.CurrentScene);
                return _statesCache;
            }

			private IEnumerable<int> GetInitialValuesForFinishedWizards(int id)
			{
				_statesCache.Clear();
				// Completed wizard values are 14, then the wizard id.
				_statesCache.Add(14);
				_statesCache.Add(id);
				return _statesCache;
			}

            /// <summary>
            /// Create initial collection value for quest.
            /// </summary>
            private IEnumerable<int> GetInitialValues(QuestState qs)
            {
                _statesCache.Clear();
                // Opened quest snapshot values are 8, then prototype id, then state id.
                _statesCache.Add(8);
                _statesCache.Add(qs.PrototypeId);
                _statesCache.Add((int) qs.StateId);
                return _statesCache;
            }

            private IEnumerable<int> GetInitialValues(int completedQuestPrototypeId)
            {
                _statesCache.Clear();
                _statesCache.Add(8);
                _statesCache.Add(completedQuestPrototypeId);
                // Same shape as opened quests, with the fixed value 9 in the state position.
                _statesCache.Add(9);
                return _statesCache;
            }


            #endregion
           

            #region Interface
            void IDisposable.Dispose()
            {
                // Disposing only resets, so the instance stays reusable; every using block on it
                // ends with a Reset.
                Reset();
            }

            public void Make(UserReadContext user, SceneObject sceneObject)
            {
                // Each Make resets first, so no field from the previous event carries over.
                Reset();
                _type = Type.Building;
                _user = user;
                _sceneObject = sceneObject;
            }

            public void Make(UserReadContext user, QuestState quest)
            {
                Reset();
                _type = Type.Quest;
                _user = user;
                _quest = quest;
            }

            public void Make(IFormState form)
            {
                Reset();
                _type = Type.Form;
                _form = form;
            }

            public void Make(IPopupState popup)
            {
                Reset();
                _type = Type.Popup;
                _popup = popup;
            }

            public void Make(bool opened)
            {
                Reset();
                _type = Type.FormChain;
                _enabled = opened;
            }

            public void Make(bool opened, bool towersMode)
            {
                Reset();
                _type = Type.MapState;
                _enabled = opened;
                _mapModeIsTowers = towersMode;
            }

            public void Make()
            {
                Reset();
                _type = Type.SceneState;
            }

            public void MakeExplicitCall()
            {
                Reset();
                _type = Type.ExplicitCall;
            }

            public void MakeInitial(UserReadContext user)
            {
                Reset();
                _type = Type.Initial;
                _user = user;
            }

            public bool AppliesTo(WizardCondition condition)
            {
                // An Initial event matches when any one value list from the snapshot matches. The
                // other event types test only their own list.
                if (_type == Type.Initial)
                {
                    // Every opened quest is tried first.
                    foreach (QuestState qs in _user.Quests.OpenedStates)
                    {
                        if (condition.IsApplies(GetInitialValues(qs))) return true;
                    }

                    foreach (int qsId in _user.Quests.CompletedFluentQuests)
                    {
                        // Completed fluent quest ids are offset by 200000 before being packed.
                        if (condition.IsApplies(GetInitialValues(qsId + 200000))) return true;
                    }

                    // Then the current form presence is tried.
                    if(condition.IsApplies(GetInitialValues())) return true;

                    foreach (SceneObject so in _user.Sector.Buildings)
                    {
                        if (condition.IsApplies(GetValues(so))) return true;
                    }

					// Every member of TechnologyTypeId is tried, owned or not; missing ones give
					// level 0.
					foreach (TechnologyTypeId ti in Enum.GetValues(typeof(TechnologyTypeId)))
					{
						if (condition.IsApplies(GetValues(ti))) return true;
					}

	                // Completed wizards are tried only when quest and wizard data both exist.
	                if ( _user.RawGameData.QuestData != null && _user.RawGameData.QuestData.WizardData != null )
	                {
		                foreach (int wid in _user.RawGameData.QuestData.WizardData.CompletedWizards)
		                {
			                if ( condition.IsApplies(GetInitialValuesForFinishedWizards(wid)) )
				                return true;
		                }
	                }

                    // The technology being researched is tried last, if there is one.
                    if (_user.Technologies.DiscoveringTechnology != null &&
                        condition.IsApplies(GetValues(_user.Technologies.DiscoveringTechnology)))
					    return true;
                }
                else if (_type >= Type.Building && _type <= Type.SceneState)
                {
                    // Covers Building through SceneState; Initial is handled above, and
                    // FinishedWizard or the reset value fall through to false.
                    return condition.IsApplies(GetConditionValues());
                }

                return false;
            }

            public void Reset()
            {
                // -1 matches no Type, so a reset event applies to no condition.
                _type = (Type) (-1);
                _user = null;
                _sceneObject = null;
                _quest = null;
                _form = null;
                _popup = null;
                // Clearing the shared list means no value from the last check stays around.
                _statesCache.Clear();
            }
            #endregion
        }

        #endregion
    }
}
