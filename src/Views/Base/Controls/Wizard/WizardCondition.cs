/*
 * Evaluates a tree of conditions against a sequence of integer states. Leaves (type 0) compare the
 * states position by position. Type 1 nodes apply when any child applies, and type 2 nodes apply
 * once every child has applied, possibly on different calls. Root lets Unity store the tree as a
 * flat pre-order list, because the child links are not serialized, and it rebuilds those links
 * after loading using _childrenCount and _indexOfFirstChild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard
{
    [Serializable]
    public class WizardCondition
    {
        /// <summary>
        /// Node kind: 0 leaf, 1 any-of, 2 all-of. Any other value never applies.
        /// </summary>
        [Json.Json]
        [SerializeField]
        private int _type;
        [Json.Json]
        [SerializeField]
        private List<int> _parts;
        /// <summary>
        /// Per-position mode: 0 means the state must equal the part, and 1 means it must differ. A
        /// missing entry counts as 0, and any other value skips that position.
        /// </summary>
        [Json.Json]
        [SerializeField]
        private List<int> _options;
        [Json.Json]
        [SerializeField]
        private int _childrenCount;
        /// <summary>
        /// Index of the first child in the flat list, or -1 when the node has no children there.
        /// </summary>
        [Json.Json]
        [SerializeField]
        private int _indexOfFirstChild;
        [Json.Json]
        [NonSerialized]
        private List<WizardCondition> _innerConditions;

        /// <summary>
        /// Per-child memory for type 2 nodes, which lasts between calls.
        /// </summary>
        [NonSerialized]
        private bool[] _results;
        
        [Serializable]
        public class Root : ISerializationCallbackReceiver
        {
            [SerializeField]
            private List<WizardCondition> _conditions;
            [NonSerialized]
            private WizardCondition _root;

            /// <summary>
            /// Node 0 is the root, so the whole tree is relinked from there.
            /// </summary>
            void ISerializationCallbackReceiver.OnAfterDeserialize()
            {
                if(_conditions == null || _conditions.Count == 0)
                {
                    _root = null;
                }else
                {
                    _root = ReadNodeFromSerializedNodes(0);
                }
            }

            void ISerializationCallbackReceiver.OnBeforeSerialize()
            {
                if (_conditions == null)
                {
                    _conditions = new List<WizardCondition>();
                }
                else
                {
                    _conditions.Clear();
                }
                // Reading RootCondition first rebuilds _root from list entry 0 if _root is unset,
                // before the list is cleared.
                AddNodeToSerializedNodes(RootCondition);
            }

            public WizardCondition RootCondition 
            {
                get
                {
                    if (_root != null) return _root;

                    if (_conditions != null && _conditions.Count > 0)
                    {
                        // Uses the stored node without relinking its children.
                        _root = _conditions[0];
                    }else
                    {
                        _root = new WizardCondition();
                    }
                    return _root;
                }
            }

            /// <summary>
            /// A node's children are laid out one after another, each followed by its own subtree,
            /// so the next child sits TotalChildrenCount+1 slots further on. Example: [AND, OR, a,
            /// b, leaf] puts OR at 1, its subtree takes 2+1 = 3 slots, and the leaf is found at 1+3
            /// = 4. The recursive call must build the child's links before TotalChildrenCount is
            /// read.
            /// </summary>
            private WizardCondition ReadNodeFromSerializedNodes(int index)
            {
                WizardCondition node = _conditions[index];
                if(node._childrenCount > 0)
                {
                    node._innerConditions = new List<WizardCondition>();
                    int childrenRead = 0;
                    int totalChildrenCount = 0;
                    while(childrenRead < node._childrenCount)
                    {
                        WizardCondition childItem = ReadNodeFromSerializedNodes(node._indexOfFirstChild + totalChildrenCount);
                        node._innerConditions.Add(childItem);
                        totalChildrenCount += childItem.TotalChildrenCount + 1;
                        childrenRead++;
                    }
                }else
                {
                    node._innerConditions = null;
                }
                return node;
            }

            private void AddNodeToSerializedNodes(WizardCondition n)
            {
                if (n == null) return;

                if (n._innerConditions != null && n._innerConditions.Count > 0 && (n._type == 1 || n._type == 2))
                {
                    n._childrenCount = n._innerConditions.Count;
                    // The node itself goes in at index Count, so its first child lands at Count+1.
                    n._indexOfFirstChild = _conditions.Count + 1;
                }else
                {
                    // A leaf keeps no children in the list, even if it has inner conditions.
                    n._childrenCount = 0;
                    n._indexOfFirstChild = -1;
                }

                _conditions.Add(n);
                if(n._childrenCount > 0)
                {
                    foreach (var child in n._innerConditions)
                    {
                        AddNodeToSerializedNodes(child);
                    }
                }
            }

            /// <summary>
            /// Lets a Root be passed wherever a WizardCondition is expected. A null Root becomes
            /// null.
            /// </summary>
            public static implicit operator WizardCondition (Root root)
            {
                return root == null ? null : root.RootCondition;
            }
        }

        /// <summary>
        /// Sized from the child count on first use and not resized afterwards.
        /// </summary>
        private bool[] Results { get { return _results ?? (_results = new bool[_innerConditions.Count]); } }

        /// <summary>
        /// Counts all descendants, not just direct children. Leaves count zero.
        /// </summary>
        private int TotalChildrenCount
        {
            get
            {
                if (_type == 0 || _innerConditions == null || _innerConditions.Count == 0) return 0;

                int total = _innerConditions.Count;
                foreach (var inner in _innerConditions)
                {
                    total += inner.TotalChildrenCount;
                }
                return total;
            }
        }

        internal bool IsApplies(IEnumerable<int> states)
        {
            if (_type == 0)
            {
                return Check(states);
            }
            if(_innerConditions == null || _innerConditions.Count == 0)
            {
                return false;  
            }
            if (_type == 1)
            {
                for (int i = 0; i < _innerConditions.Count; i++)
                {
                    if (_innerConditions[i].IsApplies(states)) return true;
                }
                return false;
            }
            if (_type == 2)
            {
                for (int i = 0; i < _innerConditions.Count; i++)
                {
                    // A child that applied on an earlier call stays true, so each child may be
                    // satisfied by a different event. Example: children X and Y, where event 1
                    // matches X giving [T,F] and false, then event 2 matches Y giving [T,T] and
                    // true.
                    if (Results[i]) continue;

                    Results[i] = _innerConditions[i].IsApplies(states);
                }

                if (Results.Any(x => !x)) return false;

                // After a success the memory is cleared, so the next evaluation starts from
                // scratch.
                for (int i = 0; i < Results.Length; i++)
                {
                    Results[i] = false;
                }
                return true;                
            }

            return false;
        }

        /// <summary>
        /// Only the first _parts.Count states are compared, and states beyond that are ignored.
        /// Example: parts [4,7] with options [0,1] against states [4,2,9] gives 4 equal 4 and 2
        /// differs from 7, so the result is true.
        /// </summary>
        private bool Check(IEnumerable<int> checkingState)
        {
            if (checkingState == null || _parts.Count == 0) return false;
            var enumerator = checkingState.GetEnumerator();
            for (int i = 0; i < _parts.Count; i++)
            {
                // Fewer states than parts means no match.
                if (!enumerator.MoveNext()) return false;
                int part = _parts[i];
                int option = 0;
                if (_options != null && i < _options.Count)
                {
                    option = _options[i];
                }

                switch (option)
                {
                    case 0:     // normal case
                        if (part != enumerator.Current) return false;
                        break;
                    case 1:     // not case
                        if (part == enumerator.Current) return false;
                        break;
                }
            }
            return true;
        }
    }
}
