/*
 * Animates one troop unit in a battle. It maps a battle animation state to the Animator's integer
 * State parameter, moves the unit toward MoveTarget with a TweenPosition on its parent, turns it
 * toward its enemies while it runs, and forwards counts to its BattleUnitUiController. SetState is
 * the entry point: choosing Run starts MoveUnit, which waits for the Idle animator state before
 * starting the tween. When the tween finishes, OnAction returns the unit to Idle unless it is
 * dead, then raises OnActionEvent with the state that ended.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Plugins.Loggers;
using Assets.ViewModel.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.Base.Common.Animations
{
    public class BattleUnitAnimationController : MonoBehaviour
    {
        /// <summary>
        /// Speed is in world units per second; MoveUnit divides the distance to the target by it to
        /// get the tween duration.
        /// </summary>
        public float Speed = 1;
        public float FrontRange = 0.5f;
        /// <summary>
        /// The chances are probabilities from 0 to 1, compared against Random.value. A value of
        /// 0.15 triggers on about 15% of calls, and 1 triggers on every call.
        /// </summary>
        public float SlowMotionChance = 0.15f;
        public float FatalitySlowMotionChance = 1f;
        [HideInInspector]
        public Animator Animator;
        public TweenPosition PositionTweener;
        public Vector3 MoveTarget;
        [HideInInspector]
        public List<BattleUnitAnimationController> Enemies;
        public BattleUnitUiController Ui;
        public bool EnableSimpleSlowMotion;
        [HideInInspector]
        public Assets.ViewModel.Base.Controls.BattleContext.BattleUnitConfig Config;

        public const string StatePropertyName = "State";
        private const string IdleStateName = "Idle";

        /// <summary>
        /// The last state applied; SetState ignores a request equal to it.
        /// </summary>
        public SubBattleController.AnimationState State { get; private set; }

        private long _currentCount;
        private long _initCount;
        private long _deadCount;

        /// <summary>
        /// Each setter refreshes the UI at once, so setting both counts updates the UI twice, the
        /// first time with a mixed pair of old and new values.
        /// </summary>
        public long CurrentCount
        {
            get
            {
                return _currentCount;
            }
            set
            {
                _currentCount = value;
                SetUiData();
            }
        }
        public long InitCount
        {
            get
            {
                return _initCount;
            }
            set
            {
                _initCount = value;
                SetUiData();
            }
        }
        public long DeadCount
        {
            get
            {
                return _deadCount;
            }
            set
            {
                _deadCount = value;
                SetUiData();
            }
        }

        private Coroutine _lookAtEnemies;
        private Coroutine _moveUnit;

        /// <summary>
        /// Also serves as Unity's editor Reset callback. Start calls it again so that Animator and
        /// the parent's TweenPosition are found at run time.
        /// </summary>
        protected void Reset()
        {
            Animator = GetComponent<Animator>();
            if (transform.parent != null)
            {
                PositionTweener = transform.parent.GetComponent<TweenPosition>();
            }
        }

        protected void Start()
        {
            Reset();
        }

        public void ResetUi(bool isRight)
        {
            if (Ui)
            {
                // The UI is detached from the unit, so later LookAt turns of the unit's hierarchy
                // no longer rotate it; its world rotation is then zeroed.
                Ui.transform.parent = null;
                Ui.transform.eulerAngles = Vector3.zero;
                // Config.Id is read as a TroopsTypeId to choose the mutant and red markers.
                // isRight is passed as the UI's isEnemy flag, so right-side units get EnemyColor.
                var troopsTypeId = (TroopsTypeId)Config.Id;
                Ui.SetStaticParams(troopsTypeId.IsMutant(),
                                   troopsTypeId.IsRed(),
                                   isRight);
            }
        }

        /// <summary>
        /// Once ResetUi has detached the UI, it is no longer destroyed together with the unit, so
        /// it is destroyed here explicitly.
        /// </summary>
        public void OnDestroy()
        {
            if (Ui)
            {
                DestroyImmediate(Ui.gameObject);
            }
        }

        public event System.Action<BattleUnitAnimationController, SubBattleController.AnimationState> OnActionEvent;

        public void SetState(SubBattleController.AnimationState state)
        {
            if (State == state)
            {
                return;
            }

            // Any movement in progress is halted before the switch: the tween, a pending MoveUnit
            // coroutine and the loop that faces enemies.
            PositionTweener.Stop();
            if (_moveUnit != null)
            {
                StopCoroutine(_moveUnit);
                _moveUnit = null;
            }
            if (_lookAtEnemies != null)
            {
                StopCoroutine(_lookAtEnemies);
            }

            State = state;
            if (Animator)
            {
                Animator.SetInteger(StatePropertyName, (int)state);
            }

            // Run also starts MoveUnit, which does the actual movement.
            if (state == SubBattleController.AnimationState.Run)
            {
                _moveUnit = StartCoroutine(MoveUnit());
            }
        }

        public IEnumerator MoveUnit()
        {
            if (!PositionTweener)
            {
                yield break;
            }

            // Checks once per frame until animator layer 0 is in the state named Idle, so movement
            // only begins from Idle.
            while (!Animator.GetCurrentAnimatorStateInfo(0).IsName(IdleStateName))
            {
                yield return null;
            }

            PositionTweener.transform.LookAt(MoveTarget);
            Animator.SetInteger(StatePropertyName, 1);
            State = SubBattleController.AnimationState.Run;
            PositionTweener.worldSpace = true;
            PositionTweener.from = PositionTweener.transform.position;
            PositionTweener.to = MoveTarget;
            // The target keeps the unit's current height, so the unit moves only horizontally.
            PositionTweener.to.y = PositionTweener.transform.position.y;
            // OnAction runs when the tween finishes; it returns the unit to Idle and raises
            // OnActionEvent.
            PositionTweener.SetOnFinished(OnAction);
            PositionTweener.ResetOnEnable=true;
            PositionTweener.enabled = true;
            // For example, a target 6 units away with Speed 2 gives a 3-second tween.
            PositionTweener.duration = ((PositionTweener.transform.position - MoveTarget)).magnitude / Speed;

            _lookAtEnemies = StartCoroutine(LookAtEnemiesCoroutine());
        }

        private IEnumerator LookAtEnemiesCoroutine()
        {
            while (true)
            {
                LookAtEnemies();
                yield return null;
            }
        }

        public void LookAtEnemies()
        {
            // The unit faces the mean x and z of all enemies, at height 0. With no enemies it
            // faces the world origin.
            var averagePosition = new Vector3(Enemies.Count > 0 ? Enemies.Average(o => o.transform.position.x): 0,
                                              0,
                                              Enemies.Count > 0 ? Enemies.Average(o => o.transform.position.z) : 0);
            // The parent is turned, which is the same transform that TweenPosition moves.
            transform.parent.LookAt(averagePosition);
        }

        public void DoSlowMotion(float timeScale, float chance)
        {
            // Random.value lies in 0..1 inclusive. A chance of 1 therefore always passes, and a
            // chance of 0 passes only when the draw is exactly 0.
            var value = Random.value;
            if (value <= chance && EffectsController.Instance)
            {
                // A time scale of about zero means the controller's own SlowTimescale is used.
                if (timeScale < 1E-06f)
                {
                    EffectsController.Instance.EnableSlowMotion();
                }
                else
                {
                    EffectsController.Instance.EnableSlowMotion(timeScale);
                }
            }
        }

        public void SetUiData()
        {
            if (Ui)
            {
                Ui.SetParams(_currentCount, _initCount);
            }
        }

        public void OnAction()
        {
            if (_lookAtEnemies != null)
            {
                StopCoroutine(_lookAtEnemies);
            }

            // The state is captured before SetState changes it, so listeners learn which action
            // just ended. A dead unit keeps its Death state.
            var state = State;
            if (State != SubBattleController.AnimationState.Death)
            {
                SetState(SubBattleController.AnimationState.Idle);
            }

            if (OnActionEvent != null)
            {
                OnActionEvent(this, state);
            }
        }

        /// <summary>
        /// Simple slow motion is opt-in for each unit and random. Fatality slow motion uses its own
        /// chance, 1 by default, and ignores EnableSimpleSlowMotion.
        /// </summary>
        public void OnSlowMotion(float timeScale)
        {
            if (EnableSimpleSlowMotion)
            {
                DoSlowMotion(timeScale, SlowMotionChance);
            }
        }

        public void OnFatalitySlowMotion(float timeScale)
        {
            DoSlowMotion(timeScale, FatalitySlowMotionChance);
        }

        /// <summary>
        /// Normal time is restored with no chance roll.
        /// </summary>
        public void OnNormalMotion()
        {
            if (EffectsController.Instance)
            {
                EffectsController.Instance.DisableSlowMotion();
            }
        }
    }
}
