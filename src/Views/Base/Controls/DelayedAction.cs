/*
 * Subclasses implement Action, and the DoOn moment decides when it runs. Awake, Enable and
 * FixedUpdate are handled directly. The Do coroutine covers Start and the three waiting moments:
 * once from Start, or on every OnEnable when ResetOnEnable is set. FixedUpdate calls Action on
 * every physics step.
 */
using UnityEngine;

namespace Assets.Views.Base.Controls
{
    public abstract class DelayedAction : MonoBehaviour {
        public enum Moment {
            Awake,
            Start,
            Enable,
            WaitForEndOfFrame,
            FixedUpdate,
            WaitForFrames,
            WaitForSeconds
        }
        public Moment DoOn;
        public bool ResetOnEnable;
        public abstract void Action ();
        public float Seconds = 1;
        public int Frames = 1;

        protected void Awake () {
            if (DoOn == Moment.Awake) {
                Action();
            }
        }

        protected void Start () {
            if (!ResetOnEnable) {
                StartCoroutine(Do());
            }
        }

        protected virtual System.Collections.IEnumerator Do () {
            switch (DoOn) {
                case Moment.Start:
                    Action();
                    break;
                case Moment.WaitForEndOfFrame:
                    yield return new WaitForEndOfFrame();
                    Action();
                    break;
                case Moment.WaitForFrames:
                    // Frames 3 waits three frames, while 0 or less runs Action without yielding.
                    var i = 0;
                    while (i < Frames) {
                        yield return null;
                        i++;
                    }
                    Action();
                    break;
                case Moment.WaitForSeconds:
                    // WaitForSeconds counts scaled time, so a time scale of 0 keeps it waiting.
                    yield return new WaitForSeconds(Seconds);
                    Action();
                    break;
            }
        }

        protected virtual void OnEnable () {
            if (ResetOnEnable) {
                StartCoroutine(Do());
            }
            if (DoOn == Moment.Enable){
                Action();
            }
        }

        protected virtual void FixedUpdate () {
            if (DoOn == Moment.FixedUpdate) {
                Action();
            }
        }
    }
}
