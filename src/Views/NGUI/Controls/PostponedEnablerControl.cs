/*
 * Activates a list of GameObjects after a delay of frames or seconds each time this component is
 * enabled. When AutoDisable is set, it deactivates them again on disable. OnEnable starts a
 * coroutine that waits and then activates the non-null targets, while OnDisable deactivates them
 * at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.NGUI.Controls
{
    public class PostponedEnablerControl : MonoBehaviour
    {
        public enum PostponeType
        {
            Frames,
            Seconds
        }

        public List<GameObject> Targets;
        public PostponeType Type;
        public int Amount;
        public bool AutoDisable;

        protected void OnEnable()
        {
            if (Targets == null || Targets.Count == 0)
            {
                return;
            }
            StartCoroutine(DelayedEnabler());
        }

        private IEnumerator DelayedEnabler()
        {
            if (Type == PostponeType.Frames)
            {
                // An Amount of 0 or less waits no frames, so the targets activate inside the same
                // OnEnable call.
                for (int i = Amount; i > 0; i--)
                {
                    yield return null;
                }
            }
            else
            {
                // Waits in scaled game time; Amount is a whole number of seconds.
                yield return new WaitForSeconds(Amount);
            }

            foreach (var target in Targets)
            {
                if (target != null)
                {
                    target.SetActive(true);
                }
            }
        }

        protected void OnDisable()
        {
            if (!AutoDisable || Targets == null || Targets.Count == 0)
            {
                return;
            }

            foreach (var target in Targets)
            {
                if (target != null)
                {
                    target.SetActive(false);
                }
            }
        }
    }
}
