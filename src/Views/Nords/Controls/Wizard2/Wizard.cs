using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Views.Nords.Controls.Wizard2
{
    public class Wizard : MonoBehaviour
    {
        /// <summary>
        /// Packs a wizard and one of its steps into one int as Id * 1000 + step Id. For example,
        /// wizard 3 and step 7 give 3007. GetActiveStepUniqueId builds this value and ForceStepSet
        /// takes it apart again.
        /// </summary>
        public const int UniqueIdShift = 1000;

        /// <summary>
        /// Represents unique ID of Wizard in range of one scene.
        /// So if you have many Wizards in one scene they must have different IDs.
        /// </summary>
        public int Id;

        [SerializeField]
        public bool RemoveAfterStart = true;
        [SerializeField]
        public bool AffectedByUserSkip = false;

        [SerializeField]
        protected WizardCondition.Root StartCondition;
        [SerializeField]
        protected WizardCondition.Root FinishCondition;
        [SerializeField]
        protected WizardCondition.Root CancelCondition;
        [SerializeField]
        protected List<WizardStep> Steps;

        public bool Running { get; private set; }
        public WizardStep CurrentActiveStep { get; private set; }

        public bool IsResumePoint { get { return CurrentActiveStep.State.ResumePoint; } }

        /// <summary>
        /// Comparison suitable for List.Sort that orders wizards by ascending Id, using
        /// Int32.CompareTo's negative, zero or positive result.
        /// </summary>
        public static int SortMethod(Wizard w1, Wizard w2)
        {
            return w1.Id.CompareTo(w2.Id);
        }

        /// <summary>
        /// Tries to start Wizard if it possible
        /// </summary>
        /// <returns>True - if started successfully</returns>
        internal bool TryStart(WizardManager2.Event wizardEvent, bool activate = false)
        {
            // The guards run in order. A running wizard, an event that does not satisfy
            // StartCondition, or an empty or null step list each refuse the start without changing
            // any state.
            if (Running)
                return false;
            if (!wizardEvent.AppliesTo(StartCondition))
                return false;
            if (Steps == null || Steps.Count == 0)
                return false;

            // With activate false, the wizard becomes Running but no step is activated here. Until
            // Activate runs, TryFinish and CheckSteps return false while CurrentActiveStep is
            // null.
            if (activate)
                Activate();

            Running = true;

            return true;
        }

        internal void Activate()
        {
            // Takes the first list entry by position, not by step Id. This throws on a null or
            // empty list, which TryStart's guards rule out. The previously active step is not
            // deactivated here.
            var step = Steps[0];
            step.Activate();
            CurrentActiveStep = step;
        }

        internal void ForceStepSet(int stepId, bool convertToSimpleId)
        {
            // Turns a unique ID back into a plain number. For example, wizard 3 with 3007 gives 7,
            // and that number is then used as a position in Steps.
            if (convertToSimpleId)
                stepId -= UniqueIdShift * Id;
            // CurrentActiveStep must be non-null here, or this call throws.
            CurrentActiveStep.Deactivate();

            var step = Steps[stepId];
            step.Activate();
            CurrentActiveStep = step;
        }

        internal void TryForceStart(
            WizardManager2.Event wizardEvent, 
            int stepId, 
            bool checkIfStartPossible)
        {
            // When checkIfStartPossible is false, StartCondition is not consulted at all. Running
            // is not tested, and stepId is used as a list position.
            if (checkIfStartPossible && !wizardEvent.AppliesTo(StartCondition))
                return;

            Running = true;

            var step = Steps[stepId];
            step.Activate();
            CurrentActiveStep = step;
        }

        /// <summary>
        /// Only evaluates FinishCondition against the event and changes no state. TryFinish, by
        /// contrast, leaves the decision to the active step.
        /// </summary>
        internal bool IsFinishedByCondition(WizardManager2.Event wizardEvent)
        {
            return wizardEvent.AppliesTo(FinishCondition);
        }

        internal int GetActiveStepUniqueId()
        {
            // Returns -1 when no step is active. Otherwise wizard 2 with step 15 yields 2015.
            if (CurrentActiveStep == null)
                return -1;
            else
                return (Id * UniqueIdShift + CurrentActiveStep.Id);
        }

        /// <summary>
        /// Tries to finish Wizard if it possible
        /// </summary>
        /// <returns>True - if finished successfully</returns>
        internal bool TryFinish(WizardManager2.Event wizardEvent)
        {
            if (!Running)
                return false;

            // Finishing is decided by the active step's TryFinish, not by this wizard's
            // FinishCondition. Stop runs only when the step accepts the event.
            if (CurrentActiveStep == null || !CurrentActiveStep.TryFinish(wizardEvent))
                return false;

            Stop();
            return true;
        }

        /// <summary>
        /// Tries to cancel Wizard if it possible
        /// </summary>
        /// <returns>True - if cancelled successfully</returns>
        internal bool TryCancel(WizardManager2.Event wizardEvent)
        {
            if (!Running)
                return false;

            // A wizard started without activation has no step, so its own CancelCondition decides.
            // Otherwise the active step alone decides.
            if (CurrentActiveStep == null)
            {
                if (!wizardEvent.AppliesTo(CancelCondition))
                    return false;
            }
            else if(!CurrentActiveStep.TryCancel(wizardEvent))
                return false;

            Stop();
            return true;
        }

        internal bool ForceCancel()
        {
            // Cancels without consulting any condition and returns false only when the wizard is
            // not running.
            if (!Running)
                return false;

            Stop();
            return true;
        }

        internal bool CheckSteps(WizardManager2.Event wizardEvent)
        {
            if (Steps == null || Steps.Count == 0)
                return false;
            if (CurrentActiveStep == null)
                return false;

            int nextStepId;
            // The active step reports the Id of the step to move to. Getting its own Id back means
            // stay, so no deactivate/activate cycle happens.
            if (!CurrentActiveStep.TryJumpToNextStep(wizardEvent, out nextStepId))
                return false;
            if (nextStepId == CurrentActiveStep.Id)
                return false;

            // Deactivation comes before the lookup. If the Id is not found, the wizard stays
            // Running with CurrentActiveStep null, and later CheckSteps and TryFinish calls return
            // false.
            CurrentActiveStep.Deactivate();
            // Here the step is looked up by its Id, not by list position.
            CurrentActiveStep = Steps.Find(ws => ws.Id == nextStepId);
            if (CurrentActiveStep == null)
            {
                Debug.LogError(string.Format(
                    "Couldn't find step ID = {0} for Wizard = {1}", nextStepId, Id));
                return false;
            }
            CurrentActiveStep.Activate();

            return true;
        }

        private void Stop()
        {
            // The step is deactivated before the reference is cleared, and Running is set to false
            // last.
            if (CurrentActiveStep != null)
                CurrentActiveStep.Deactivate();
            CurrentActiveStep = null;

            Running = false;
        }
    }

    /// <summary>
    /// Empty marker attributes derived from PropertyAttribute, which Unity uses to select property
    /// drawers for the marked fields.
    /// </summary>
    public static class WizardEnumsHelpers
    {
        public class WizardIdAsIntAttribute : PropertyAttribute
        {
        }

        public class WizardStepIdAsIntAttribute : PropertyAttribute
        {

        }
    }

    /// <summary>
    /// A node of a condition tree. It is either a leaf that compares a state list, or an OR/AND
    /// over child nodes. Root stores the tree as a flat list.
    /// </summary>
    [System.Serializable]
    public class WizardCondition
    {
        /// <summary>
        /// First value of a state list that conditions compare against; the codes are the raw ones
        /// the Base WizardManager adds (popups add 4 and 5 raw). The login and fluent-quest codes
        /// share one value, as Base's StateIdForWizards.Completed does; the second value tells them apart.
        /// </summary>
        public enum ValueType
        {
            StateOff = 0,
            StateOn = 1,
            CompletedBuilding = 0,
            PendingBuilding = 1,
            OpenedForm = 2,
            ClosedForm = 3,
            StartedQuest = 6,
            ExplicitReward = 7,
            ExplicitCall = 9,
            Map = 10,
            FormsChain = 11,
            CompletedFluentQuest = 12,
            UserLoginComplete = 12,
            ChangedScene = 13,
            FinishedWizard = 14
        }

        /// <summary>
        /// Any _type other than 0, 1 or 2 makes IsApplies return false.
        /// </summary>
        [SerializeField]
        int _type; // 0 - condition; 1 - or; 2 - and
        /// <summary>
        /// Expected values, compared position by position with the incoming state sequence.
        /// </summary>
        [SerializeField]
        private List<int> _parts;
        /// <summary>
        /// 0 - have; 1 - doesn't have
        /// </summary>
        [SerializeField]
        private List<int> _options;

        /// <summary>
        /// Together with _indexOfFirstChild, this is persisted so that Root can rebuild the tree
        /// from its flat list.
        /// </summary>
        [SerializeField]
        int _childrenCount;
        [SerializeField]
        int _indexOfFirstChild;

        /// <summary>
        /// Rebuilt by Root after deserialization and never stored directly.
        /// </summary>
        [System.NonSerialized]
        List<WizardCondition> _innerConditions;
        /// <summary>
        /// Per-child AND flags that persist between IsApplies calls.
        /// </summary>
        [System.NonSerialized]
        bool[] _results;

        bool[] Results
        {
            get
            {
                // Allocated once, at first use, with the child count at that moment.
                return _results ?? (_results = new bool[_innerConditions.Count]);
            }
        }
        /// <summary>
        /// Counts all descendants, not just direct children; a leaf returns 0. For example, an AND
        /// over two leaves and an OR of three leaves gives 3 + 3 = 6. Root uses this to skip a
        /// child's subtree in the flat list.
        /// </summary>
        int TotalChildrenCount
        {
            get
            {
                if (_type == 0 || _innerConditions == null || _innerConditions.Count == 0)
                    return 0;

                var count = _innerConditions.Count;
                foreach (var ic in _innerConditions)
                    count += ic.TotalChildrenCount;

                return count;
            }
        }

        internal bool IsApplies(IEnumerable<int> states)
        {
            if (_type == 0)
                return Check(states);

            if (_innerConditions == null || _innerConditions.Count == 0)
                return false;

            if (_type == 1) // or
            {
                // OR stops at the first child that applies.
                for (int i = 0; i < _innerConditions.Count; i++)
                {
                    if (_innerConditions[i].IsApplies(states))
                        return true;
                }
                return false;
            }
            else if (_type == 2) //and
            {
                for (int i = 0; i < _innerConditions.Count; i++)
                {
                    // AND remembers which children matched on earlier events, so different events
                    // can satisfy different parts. With children A and B, an event matching A
                    // returns false; a later event matching B then returns true.
                    if (Results[i])
                        continue;
                    Results[i] = _innerConditions[i].IsApplies(states);
                }


                // On failure the flags are kept for the next event. Only a full success clears
                // them.
                if (Results.Any(x => !x))
                    return false;

                // reset for next use
                for (int i = 0; i < Results.Length; i++)
                    Results[i] = false;

                return true;
            }

            return false;
        }

        private bool Check(IEnumerable<int> checkingState)
        {
            // A null state sequence or an empty _parts list never matches.
            if (checkingState == null || _parts.Count == 0)
                return false;

            var enumChecking = checkingState.GetEnumerator();
            for (int i = 0; i < _parts.Count; i++)
            {
                // A state sequence shorter than _parts fails, and extra trailing states are
                // ignored. For parts [2,5] with options [0,1], the states [2,7] match, while [2,5]
                // and [2] do not.
                if (!enumChecking.MoveNext())
                    return false;

                var stateNeeded = _parts[i];
                var option = 0;
                // A missing option entry defaults to 0. An option value other than 0 or 1 skips
                // the comparison for that position.
                if (_options != null && i < _options.Count)
                    option = _options[i];

                switch (option)
                {
                    // have
                    case 0:     
                        if (stateNeeded != enumChecking.Current)
                            return false;
                        break;
                    // don't have
                    case 1:
                        if (stateNeeded == enumChecking.Current)
                            return false;
                        break;
                }
            }

            return true;
        }

        [System.Serializable]
        public class Root : ISerializationCallbackReceiver
        {
            [SerializeField]
            List<WizardCondition> _conditions;

            [System.NonSerialized]
            WizardCondition _root;

            /// <summary>
            /// Rebuilds the tree starting from entry 0, which is always the root.
            /// </summary>
            void ISerializationCallbackReceiver.OnAfterDeserialize()
            {
                if (_conditions == null || _conditions.Count == 0)
                    _root = null;
                else
                    _root = ReadNodeFromSerializedNodes(0);
            }

            void ISerializationCallbackReceiver.OnBeforeSerialize()
            {
                // Reuses or creates the list and refills it in pre-order from the current tree.
                if (_conditions == null)
                    _conditions = new List<WizardCondition>();
                else
                    _conditions.Clear();

                AddNodeToSerializedNodes(RootCondition);
            }

            public WizardCondition RootCondition
            {
                get
                {
                    if (_root != null)
                        return _root;

                    // Falls back to the first stored entry, or to a fresh node when nothing is
                    // stored.
                    if (_conditions != null && _conditions.Count > 0)
                        _root = _conditions[0];
                    else
                        _root = new WizardCondition();

                    return _root;
                }
            }

            private WizardCondition ReadNodeFromSerializedNodes(int index)
            {
                var condition = _conditions[index];
                // A node's children sit after it in pre-order, each one followed by its own
                // subtree. For an AND at index 0 whose first child is an OR at 1 with leaves at 2
                // and 3, the next child is at 1 + 2 + 1 = 4.
                if (condition._childrenCount > 0)
                {
                    condition._innerConditions = new List<WizardCondition>();

                    int childIndex = 0;
                    int offset = 0;
                    while (childIndex < condition._childrenCount)
                    {
                        var child = ReadNodeFromSerializedNodes(condition._indexOfFirstChild + offset);
                        condition._innerConditions.Add(child);
                        // This relies on the recursive call above having already built the child's
                        // _innerConditions. Otherwise TotalChildrenCount would be 0 and the
                        // offsets would go wrong.
                        offset += child.TotalChildrenCount + 1;
                        childIndex++;
                    }
                }
                else
                	condition._innerConditions = null;

                return condition;
            }

            private void AddNodeToSerializedNodes(WizardCondition n)
            {
                if (n == null)
                    return;

                // Leaves, and OR/AND nodes without children, are stored with 0 children and a
                // first-child index of -1.
                if (n._innerConditions != null && n._innerConditions.Count > 0 && 
                    (n._type == 1 || n._type == 2))
                {
                    n._childrenCount = n._innerConditions.Count;
                    // This is computed before n is added, so it points to the slot just after n,
                    // where the first child lands.
                    n._indexOfFirstChild = _conditions.Count + 1;
                }
                else
                {
                    n._childrenCount = 0;
                    n._indexOfFirstChild = -1;
                }

                _conditions.Add(n);

                if (n._childrenCount > 0)
                {
                    foreach (var child in n._innerConditions)
                        AddNodeToSerializedNodes(child);
                }
            }

            /// <summary>
            /// Lets a Root be used wherever a WizardCondition is expected. A null Root converts to
            /// null.
            /// </summary>
            public static implicit operator WizardCondition(Root root)
            {
                return root != null ? root.RootCondition : null;
            }
        }
    }
}
