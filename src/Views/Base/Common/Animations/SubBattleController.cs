/*
 * Sequences the animations of a small fight between two lists of units, each unit carrying a queue
 * of animation states to play. Play starts every unit whose queue begins with Run. After that,
 * OnAction reacts to each unit event by releasing the next queued attacks, hits or deaths on one
 * side or the other; SubscribeAllControllers attaches OnAction to each unit's OnActionEvent. Hits
 * and deaths subtract per-round losses from a unit's count. When every queue is empty the battle
 * finishes, counts are reconciled with the configured totals, and OnFinish fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Assets.ViewModel.Base.Controls.BattleContext;
using Assets.Views.Base.Common.Misc.Attributes;
using UnityEngine;

namespace Assets.Views.Base.Common.Animations {
  public class SubBattleController : MonoBehaviour {
    public enum AnimationState {
      Idle,
      Run,
      Attack,
      Fatality,
      TakeHit,
      Death
    }

    /// <summary>
    /// Pairs one animated unit with its config and the queue of states it still has to play, which
    /// is consumed from the front.
    /// </summary>
    public class ScheduledUnit {
      public BattleUnitAnimationController Unit;
      public BattleUnitConfig Config;

      /// <summary>
      /// Holds AnimationState values as ints; FirstAction casts them back.
      /// </summary>
      [EnumForInteger(typeof(AnimationState))]
      public List<int> Schedule = new List<int>();

      /// <summary>
      /// An empty queue reads as Idle, so callers need no bounds check.
      /// </summary>
      public AnimationState FirstAction {
        get {
          if (Schedule.Count > 0) {
            return (AnimationState)Schedule[0];
          }
          return AnimationState.Idle;
        }
      }

      /// <summary>
      /// Plays the head of the queue and drops it. TakeHit and Death also consume the oldest
      /// RoundsLoses entry: a count of 10 with losses [3, 2] becomes 7, leaving [2]. An empty queue
      /// does nothing.
      /// </summary>
      public void ExecuteAndRemoveFirst() {
        if (Schedule.Count == 0) {
          return;
        }

        AnimationState animationState = FirstAction;
        if (animationState == AnimationState.TakeHit || animationState == AnimationState.Death) {
          if (Config.RoundsLoses.Count > 0) {
            Unit.CurrentCount -= Config.RoundsLoses[0];
            Config.RoundsLoses.RemoveAt(0);
          }
        }

        Unit.SetState(animationState);

        Schedule.RemoveAt(0);
      }

      /// <summary>
      /// Consumes the newest RoundsLoses entry instead of the oldest, leaving the front entries for
      /// queued hits; an empty list does nothing.
      /// </summary>
      public void ExecuteFatalityDamage() {
        int lastIndex = Config.RoundsLoses.Count - 1;
        if (lastIndex == -1) {
          return;
        }

        Unit.CurrentCount -= Config.RoundsLoses[lastIndex];
        Config.RoundsLoses.RemoveAt(lastIndex);
        // A unit already mid-animation keeps its state while alive, but a count at or below zero
        // always switches it to Death.
        if (Unit.State == AnimationState.Idle && Unit.CurrentCount > 0) {
          Unit.SetState(AnimationState.TakeHit);
        }

        if (Unit.CurrentCount <= 0) {
          Unit.SetState(AnimationState.Death);
        }
      }
    }

    /// <summary>
    /// True puts attackers on the left and defenders on the right; false swaps them.
    /// </summary>
    public bool YouIsAttacker;
    public readonly List<ScheduledUnit> AttackerUnits = new List<ScheduledUnit>();
    public readonly List<ScheduledUnit> DefenderUnits = new List<ScheduledUnit>();
    /// <summary>
    /// Set by FinishSubBattle; while it is true OnAction ignores every event, until InitAndPlay
    /// clears it.
    /// </summary>
    private bool _finished;

    public event Action OnFatality;
    public event Action OnFinish;

    public event Action OnRefreshUi;

    public List<ScheduledUnit> LeftUnits {
      get { return YouIsAttacker ? AttackerUnits : DefenderUnits; }
    }

    public List<ScheduledUnit> RightUnits {
      get { return YouIsAttacker ? DefenderUnits : AttackerUnits; }
    }

    /// <summary>
    /// Unit events reach OnAction only after this runs; a second call adds a second handler per
    /// unit.
    /// </summary>
    public void SubscribeAllControllers() {
      foreach (ScheduledUnit scheduledUnit in AttackerUnits) {
        scheduledUnit.Unit.OnActionEvent += OnAction;
      }

      foreach (ScheduledUnit scheduledUnit in DefenderUnits) {
        scheduledUnit.Unit.OnActionEvent += OnAction;
      }
    }

    /// <summary>
    /// Clears the finished flag so a replay responds to events again, then starts the units.
    /// </summary>
    [ContextMenu("Init and Play")]
    public void InitAndPlay() {
      if (AttackerUnits == null || DefenderUnits == null) {
        return;
      }

      _finished = false;
      Play();
    }

    /// <summary>
    /// Union visits each unit once even if it appears in both lists.
    /// </summary>
    public void Play() {
      foreach (ScheduledUnit scheduledUnit in AttackerUnits.Union(DefenderUnits)) {
        scheduledUnit.Unit.LookAtEnemies();
        CheckAndPlayFirst(scheduledUnit);
      }
    }

    /// <summary>
    /// Only a leading Run is started here. Units opening with Attack or Fatality stay Idle until
    /// OnAction releases them, and TakeHit or Death wait for an enemy's Attack.
    /// </summary>
    private void CheckAndPlayFirst(ScheduledUnit scheduledUnit) {
      AnimationState scheduledUnitAction = scheduledUnit.FirstAction;
      if (scheduledUnitAction == AnimationState.TakeHit || scheduledUnitAction == AnimationState.Death) {
        //default state so first action is not happened
        return;
      }

      if (scheduledUnitAction == AnimationState.Run) {
        scheduledUnit.ExecuteAndRemoveFirst();
      }
    }

    /// <summary>
    /// The sender is looked up among attackers first. A sender found in neither list is treated as
    /// a defender with a null scheduled unit.
    /// </summary>
    public void OnAction(BattleUnitAnimationController sender, AnimationState action) {
      if (_finished) {
        return;
      }

      if (OnRefreshUi != null) {
        OnRefreshUi();
      }

      bool isSenderAttacker = true;
      ScheduledUnit senderScheduledUnit = AttackerUnits.FirstOrDefault(unit => unit.Unit == sender);
      if (null == senderScheduledUnit) {
        senderScheduledUnit = DefenderUnits.FirstOrDefault(unit => unit.Unit == sender);
        isSenderAttacker = false;
      }

      List<ScheduledUnit> senders = isSenderAttacker ? AttackerUnits : DefenderUnits;
      List<ScheduledUnit> receivers = isSenderAttacker ? DefenderUnits : AttackerUnits;
      // A side counts as waiting when none of its units is attacking, doing a fatality or running,
      // and none has a fatality queued next.
      bool receiversWaitingAction = receivers.FirstOrDefault(controller => controller.Unit.State == AnimationState.Attack
                                                                           || controller.Unit.State == AnimationState.Fatality
                                                                           || controller.Unit.State == AnimationState.Run
                                                                           || controller.FirstAction == AnimationState.Fatality) == null;

      bool sendersWaitingAction = senders.FirstOrDefault(controller => controller.Unit.State == AnimationState.Attack
                                                                       || controller.Unit.State == AnimationState.Fatality
                                                                       || controller.Unit.State == AnimationState.Run
                                                                       || controller.FirstAction == AnimationState.Fatality) == null;

      switch (action) {
        case AnimationState.Run:
        case AnimationState.TakeHit:
        case AnimationState.Death:
          // After a run, hit or death, idle units on the other side with a queued Attack or
          // Fatality start only when the sender's side is quiet, and the reverse, so the sides
          // take turns.
          if (sendersWaitingAction) {
            foreach (ScheduledUnit scheduledUnit in receivers.Where(unit => unit.Unit.State == AnimationState.Idle && (unit.FirstAction == AnimationState.Attack || unit.FirstAction == AnimationState.Fatality))) {
              scheduledUnit.ExecuteAndRemoveFirst();
            }
          }

          if (receiversWaitingAction) {
            foreach (ScheduledUnit scheduledUnit in senders.Where(unit => unit.Unit.State == AnimationState.Idle && (unit.FirstAction == AnimationState.Attack || unit.FirstAction == AnimationState.Fatality))) {
              scheduledUnit.ExecuteAndRemoveFirst();
            }
          }

          break;
        case AnimationState.Attack:
          // An attack lands on every receiver whose next step is TakeHit or Death, all at once.
          foreach (ScheduledUnit scheduledUnit in receivers.Where(unit => unit.FirstAction == AnimationState.TakeHit || unit.FirstAction == AnimationState.Death)) {
            scheduledUnit.ExecuteAndRemoveFirst();
          }

          break;
        case AnimationState.Fatality:
          // A fatality releases the sender's follow-up Run if it comes next, then notifies
          // listeners.
          if (senderScheduledUnit != null && senderScheduledUnit.FirstAction == AnimationState.Run) {
            senderScheduledUnit.ExecuteAndRemoveFirst();
          }

          if (OnFatality != null) {
            OnFatality();
          }

          break;
      }

      // Any non-empty queue keeps the battle going.
      if (AttackerUnits.Union(DefenderUnits).FirstOrDefault(unit => unit.Schedule.Count > 0) != null) {
        return;
      }

      if (action != AnimationState.Run) {
        //running action is cyclical and not ends
        FinishSubBattle();
      }
    }

    /// <summary>
    /// Sets each unit that still has unconsumed round losses to Health minus Loses. For example,
    /// Health 10 and Loses 4 give 6, so a unit showing 8 is set to 6 and plays TakeHit; a result of
    /// 0 plays Death.
    /// </summary>
    public void FinishSubBattle() {
      _finished = true;
      foreach (ScheduledUnit scheduledUnit in AttackerUnits.Union(DefenderUnits)) {
        long newCount = scheduledUnit.Config.Health - scheduledUnit.Config.Loses;
        if (scheduledUnit.Config.RoundsLoses.Count > 0 && newCount != scheduledUnit.Unit.CurrentCount) {
          scheduledUnit.Unit.CurrentCount = newCount;
          scheduledUnit.Unit.SetState(newCount != 0L ? AnimationState.TakeHit : AnimationState.Death);
        }
      }

      if (OnRefreshUi != null) {
        OnRefreshUi();
      }

      if (OnFinish != null) {
        OnFinish();
      }
    }

    /// <summary>
    /// Gives each unit the whole opposite list as its Enemies, built fresh on every call.
    /// </summary>
    public void SetEnemiesList() {
      foreach (ScheduledUnit @unit in AttackerUnits) {
        @unit.Unit.Enemies = DefenderUnits.Select(scheduledUnit => scheduledUnit.Unit).ToList();
      }

      foreach (ScheduledUnit @unit in DefenderUnits) {
        @unit.Unit.Enemies = AttackerUnits.Select(scheduledUnit => scheduledUnit.Unit).ToList();
      }
    }
  }
}
