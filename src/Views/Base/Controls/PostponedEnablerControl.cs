/*
 * Activates the listed objects a set number of frames or seconds after this component is enabled.
 * When AutoDisable is on, it deactivates them at once when the component is disabled. Null entries
 * in Targets are skipped both ways.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Base.Controls
{
    public class PostponedEnablerControl : MonoBehaviour
    {
        public List<GameObject> Targets;
        public PostponeType Type;
        public int Amount;
        public bool AutoDisable;

        public enum PostponeType
        {
            Frames,
            Seconds
        }

        protected void OnEnable()
        {
            if (Targets == null || Targets.Count == 0)
            {
                return;
            }
            StartCoroutine(DelayedEnabler());
        }

        IEnumerator DelayedEnabler()
        {
            // Frames mode yields once per frame, Amount times. Zero or a negative Amount waits no
            // frames, so the targets are enabled during OnEnable itself.
            if (Type == PostponeType.Frames)
            {
                var timeout = Amount;
                while (timeout > 0)
                {
                    yield return null;
                    timeout--;
                }
            }
            else
            {
                // Seconds mode waits Amount seconds of scaled game time.
                yield return new WaitForSeconds(Amount);
            }
            foreach (var target in Targets)
            {
                if (target == null)
                {
                    continue;
                }
                target.SetActive(true);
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
                if (target == null)
                {
                    continue;
                }
                target.SetActive(false);
            }
        }
    }
}
