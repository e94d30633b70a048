/*
 * Keeps this object's world position on one of the FollowTo objects. The choice comes from a bound
 * int index or a bound bool flag, where false picks entry 0 and true picks entry 1. OnChange
 * selects the target, and Update copies its position every frame. An invalid choice clears the
 * target, so the object stays wherever it last was.
 */
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.Bindings
{
    [AddComponentMenu("Braredex/Bindings/Game/Object Follower Binding")]
    public class ObjectFollowerBinding : Binding
    {
        /// <summary>
        /// List of objects to follow to.
        /// </summary>
        public List<GameObject> FollowTo;

        /// <summary>
        /// Context property with int index or
        /// </summary>
        public Property<int> FollowToIndex;

        /// <summary>
        /// toggle to object between 0 and 1 by bool flag.
        /// </summary>
        public Property<bool> FollowToFlag;

        private Transform target;

        protected override void Bind()
        {
            var property = FindProperty(Path);
            if (property == null)
            {
                return;
            }
            // The int view is tried first, and the bool view only if that fails. A property of
            // neither type is not subscribed.
            if (!PropertiesHelper.TryGetProperty(property, out FollowToIndex) &&
                !PropertiesHelper.TryGetProperty(property, out FollowToFlag))
            {
                return;
            }

            property.OnChange += OnChange;
        }

        protected override void OnChange()
        {
            // Cleared first so that every early return below leaves the object without a target.
            target = null;
            if (FollowTo == null || FollowTo.Count == 0)
            {
                return;
            }

            // Falls back to entry 0 when neither typed view is set.
            var index = 0;
            if (FollowToIndex != null)
            {
                index = FollowToIndex;
            }
            else if (FollowToFlag != null)
            {
                index = FollowToFlag ? 1 : 0;
            }

            // An index such as 3 with two entries stops following, and base.OnChange is skipped.
            if (index < 0 || index >= FollowTo.Count)
            {
                return;
            }

            target = FollowTo[index].transform;

            base.OnChange();
        }

        protected void Update()
        {
            // Unity's object truth test is false for both null and destroyed transforms, so
            // following stops when the target is destroyed.
            if (!target)
            {
                return;
            }

            gameObject.transform.position = target.position;
        }
    }
}
