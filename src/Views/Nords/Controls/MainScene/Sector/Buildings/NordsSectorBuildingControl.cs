/*
 * Switches a sector building between child objects by level, state and race, choosing from
 * parallel lists the entry with the highest level threshold that the level reaches. Set activates
 * the chosen object, or the default when nothing matches. It also moves click forwarding to that
 * object's IPressHandler, passes on the stored drag camera, and forwards the state to the object's
 * own IBuildingAnimationStateSetter. Awake checks the list lengths and hides every variant.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.Views.Base.Common.Animations;
using Assets.Views.Base.Common.Managing;
using Assets.Views.NGUI.Controls.MainScene.Sector.Building;
using Assets.Views.NGUI.Extensions.Buttons;
using Assets.Views.NGUI.Extensions.Cameras;
using UnityEngine;

namespace Assets.Views.Nords.Controls.MainScene.Sector.Buildings
{
    public class NordsSectorBuildingControl : MonoBehaviour, IBuildingAnimationStateSetter
    {
        public SectorBuildingDetailsComponent Details;
        public ModuleLoader DetailsLoader;

        [SerializeField]
        protected GameObject DefaultBuiding;
        /// <summary>
        /// The lists are parallel: index i of LevelStates, BrokenStates, RaceStates and
        /// AnyRaceStates describes GameObjects[i].
        /// </summary>
        [SerializeField]
        protected List<int> LevelStates;
        [SerializeField]
        protected List<int> BrokenStates;
        [SerializeField]
        protected List<int> RaceStates;
        [SerializeField]
        protected List<GameObject> GameObjects;
        /// <summary>
        /// True lets an entry match any race.
        /// </summary>
        [SerializeField]
        protected List<bool> AnyRaceStates;

        public event Action Clicked;

        private GameObject _currentGameObject;

        /// <summary>
        /// Starts at -1, so a level of 0 or more on the first Set selects an object.
        /// </summary>
        private int _currentLevel = -1;
        private IPressHandler _pressControl;
        private IBuildingAnimationStateSetter _animStateSetter;
        private SectorBuildingInfoContext.BuildingState _currentState;
        private DragCamera _currentDragCamera;
        private Race _currentRace;

        public void SetLevel(int level)
        {
            Set(level, _currentState, _currentRace);
        }

        public void SetState(SectorBuildingInfoContext.BuildingState state)
        {
            Set(_currentLevel, state, _currentRace);
        }

        /// <summary>
        /// Same as SetState for this class.
        /// </summary>
        public void SetStateDeferred(SectorBuildingInfoContext.BuildingState state)
        {
            Set(_currentLevel, state, _currentRace);
        }

        public void Set(int level, SectorBuildingInfoContext.BuildingState state, Race race)
        {
            // A state change resets the level to -1, so the object is chosen again even when the
            // level and race are unchanged.
            if (_currentState != state)
            {
                _currentLevel = -1;
                _currentState = state;
            }
            if (_currentLevel != level || _currentRace != race)
            {
                _currentLevel = level;
                _currentRace = race;
                // No matching entry falls back to DefaultBuiding.
                var newObject = GetGameObject(level, state, race) ?? DefaultBuiding;
                if (_currentGameObject != newObject)
                {
                    if (_currentGameObject != null)
                    {
                        _currentGameObject.SetActive(false);
                    }
                    ClearCurrentObject();
                    _currentGameObject = newObject;
                    _currentGameObject.SetActive(true);
                    InitCurrentObject();
                }
                else
                {
                    // When the object stays the same, only the deferred animation state is
                    // refreshed.
                    UpdateAnimState();
                }
            }
        }

        private GameObject GetGameObject(int level, SectorBuildingInfoContext.BuildingState state, Race race)
        {
            int max = -1;
            int targetIndex = -1;
            for (int i = 0; i < GameObjects.Count; i++)
            {
                // An entry needs level >= its threshold and an equal state; for example, with
                // thresholds {1, 5, 10} and level 7, index 1 is chosen.
                if (level < LevelStates[i] || state != (SectorBuildingInfoContext.BuildingState)BrokenStates[i]) continue;
                if (race != (Race)RaceStates[i] && AnyRaceStates[i] == false) continue;
                // With equal thresholds, the earliest entry is kept.
                if (max >= LevelStates[i]) continue;
                max = LevelStates[i];
                targetIndex = i;
            }
            // A negative index means no match, so null comes back and the
            // default is used instead.
            return targetIndex < 0 ? null : GameObjects[targetIndex];
        }

        public void SetDragCamera(DragCamera dragCamera)
        {
            _currentDragCamera = dragCamera;
            // The camera is stored for later objects, and only a DragHandler press control
            // receives it.
            var control = _pressControl as DragHandler;
            if (control != null)
            {
                control.DragCamera = dragCamera;
            }
        }

        public void EnableAnimation(bool value)
        {
            // Includes inactive children, so hidden variants are switched too.
            Animator[] animators = gameObject.GetComponentsInChildren<Animator>(true);
            foreach (Animator anim in animators)
                anim.enabled = value;

            AnimationTimer[] animationTimers = gameObject.GetComponentsInChildren<AnimationTimer>(true);
            foreach (AnimationTimer animTimer in animationTimers)
                animTimer.enabled = value;
        }

        protected void Awake()
        {
            // Every list must be at least as long as GameObjects; otherwise an error is logged and
            // Awake stops before hiding anything.
            if (GameObjects.Count > LevelStates.Count || GameObjects.Count > LevelStates.Count || GameObjects.Count > BrokenStates.Count || GameObjects.Count > RaceStates.Count || GameObjects.Count > AnyRaceStates.Count)
            {
                Debug.LogError("Wrong data!");
                return;
            }
            // Uses the first child as the default when none is assigned.
            if (!DefaultBuiding && transform.childCount > 0)
            {
                DefaultBuiding = transform.GetChild(0).gameObject;
            }
            for (int i = 0; i < GameObjects.Count; i++)
            {
                GameObjects[i].SetActive(false);
            }
            Set(_currentLevel, _currentState, _currentRace);
            
            if (!Details && DetailsLoader)
            {
                // Details come from the loader when they are not assigned; the handler removes
                // itself after the first load.
                DetailsLoader.ModuleLoaded += DetailsLoaded;
            }
        }

        private void DetailsLoaded()
        {
            if (DetailsLoader.Instance)
            {
                Details = DetailsLoader.Instance.GetComponent<SectorBuildingDetailsComponent>();
            }
            DetailsLoader.ModuleLoaded -= DetailsLoaded;
        }

        private void InvokeClick()
        {
            if (Clicked != null)
            {
                Clicked();
            }
        }

        private void ClearCurrentObject()
        {
            // The caller has already deactivated the object; this drops the reference and the
            // click forwarding.
            _currentGameObject = null;
            if (_pressControl != null)
            {
                _pressControl.Clicked -= InvokeClick;
                _pressControl = null;
            }
        }

        protected void UpdateAnimState(bool force = false)
        {
            if (_animStateSetter == null) return;
            // Broken buildings get no animation state.
            if (_currentState == SectorBuildingInfoContext.BuildingState.Broken) return;

            // A new object gets the state immediately, and a kept object gets it deferred.
            if (force)
                _animStateSetter.SetState(_currentState);
            else
                _animStateSetter.SetStateDeferred(_currentState);
        }

        private void InitCurrentObject()
        {
            if (_currentGameObject == null)
            {
                return;
            }
            _pressControl = _currentGameObject.GetComponent(typeof(IPressHandler)) as IPressHandler;
            if (_pressControl != null)
            {
                _pressControl.Clicked += InvokeClick;
            }
            // Applies the stored drag camera to the new object's press handler.
            SetDragCamera(_currentDragCamera);
            _animStateSetter = _currentGameObject.GetComponent(typeof(IBuildingAnimationStateSetter)) as IBuildingAnimationStateSetter;
            UpdateAnimState(true);
        }
    }
}
