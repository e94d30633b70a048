/*
 * Queues items and hands them to the activator callback a few at a time, so activation can be
 * spread over several calls until Empty turns true.
 */
using System;
using System.Collections.Generic;

namespace Assets.Views.Base.Controls.MainScene.Map.Controls
{
    public class PostponedActivator<T>
    {
        private readonly Action<T> _activator;
        private readonly List<T> _postponedObjects = new List<T>();

        public bool Empty
        {
            get { return _postponedObjects.Count == 0; }
        }

        public PostponedActivator(Action<T> activator)
        {
            _activator = activator;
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
        /// Works backwards from the end of the list, taking at most count items: 5 items with count
        /// 2 activate and remove indices 4 and 3, leaving 3. A count of zero or less activates
        /// nothing.
        /// </summary>
        public bool TryActivateObjects(int count)
        {
            var end = _postponedObjects.Count - 1;
            for (var i = end; end - count < i && i >= 0; i--)
            {
                _activator(_postponedObjects[i]);
                _postponedObjects.RemoveAt(i);
            }
            return _postponedObjects.Count == 0;
        }
    }
}
