/*
 * Holds items whose activation is deferred and activates them in batches through the callback
 * given to the constructor.
 */
using System;
using System.Collections.Generic;

namespace Assets.Views.NGUI.Controls.MainScene.Map.Controls
{
    public class PostponedActivator<T>
    {
        private readonly Action<T> _activator;
        private readonly List<T> _postponedObjects = new List<T>();

        public PostponedActivator(Action<T> activator)
        {
            _activator = activator;
        }

        public bool Empty
        {
            get { return _postponedObjects.Count == 0; }
        }

        public void PostponeTargetActivation(T target)
        {
            _postponedObjects.Add(target);
        }

        public void RemoveTarget(T target)
        {
            _postponedObjects.Remove(target);
        }

        public void Clear()
        {
            _postponedObjects.Clear();
        }

        /// <summary>
        /// Activates up to `count` items from the end of the list and removes them, then reports
        /// whether the list is now empty. For example, with 5 items and count 3, indices 4, 3 and 2
        /// run and false is returned; the next call runs 1 and 0 and returns true. A count of 0 or
        /// less activates nothing.
        /// </summary>
        public bool TryActivateObjects(int count)
        {
            var lastInd = _postponedObjects.Count - 1;
            int newInd;
            for (newInd = lastInd; lastInd - count < newInd && newInd >= 0; newInd--)
            {
                _activator(_postponedObjects[newInd]);
                _postponedObjects.RemoveAt(newInd);
            }

            var finished = _postponedObjects.Count == 0;
            return finished;
        }
    }
}
