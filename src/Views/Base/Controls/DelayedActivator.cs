/*
 * Delayed actions that set GameObjects active, or a component enabled, when the base DelayedAction
 * timing fires; Disable flips the action to deactivate.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Views.Base.Controls
{
    public class DelayedActivator : DelayedAction {
        public List<GameObject> Targets;
        public bool Disable;
        public override void Action () {
            if (Targets == null) {
                return;
            }
            // Destroyed or empty entries are filtered out by Unity's object truthiness.
            foreach (var target in Targets.Where(o => o)) {
                target.SetActive(!Disable);
            }
        }
    }

    public class DelayedComponentActivator : DelayedAction {
        public MonoBehaviour Component;
        public bool Disable;
        public override void Action () {
            Component.enabled = !Disable;
        }
    }
}
