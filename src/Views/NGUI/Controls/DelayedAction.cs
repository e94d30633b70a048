/*
 * Base for components that run Action at a chosen moment of the Unity lifecycle. Awake, Enable and
 * FixedUpdate run Action directly from those callbacks, and the other moments go through the Do
 * coroutine. With ResetOnEnable the coroutine starts on each OnEnable instead of once in Start, so
 * the delay restarts every time the object is re-enabled.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Views.NGUI.Controls
{
	public abstract class DelayedAction : MonoBehaviour
	{
		public Moment DoOn;

		public float Seconds = 1f;
		public int Frames = 1;
        public bool ResetOnEnable;

        /// <summary>
        /// Awake, Enable and FixedUpdate are not handled inside Do, so for them the coroutine ends
        /// at once.
        /// </summary>
        public enum Moment
		{
			Awake,
			Start,
			Enable,
			WaitForEndOfFrame,
			FixedUpdate,
			WaitForFrames,
			WaitForSeconds
		}

		protected void Awake()
		{
			if (DoOn == Moment.Awake)
				Action();
		}

        protected void Start()
        {
            if (!ResetOnEnable)
                StartCoroutine(Do());
        }

		protected virtual IEnumerator Do()
		{
			switch (DoOn)
			{
				case Moment.Start:
					Action();
				    break;
				case Moment.WaitForEndOfFrame:
					yield return new WaitForEndOfFrame();
					Action();
                    break;
				case Moment.WaitForFrames:
					// With Frames at 0 or below, no frame is skipped and Action runs during the
					// same call.
					for (int i = 0; i < Frames; i++)
						yield return null;
					Action();
                    break;
				case Moment.WaitForSeconds:
					yield return new WaitForSeconds(Seconds);
					Action();
					break;
			}
		}

        protected virtual void OnEnable()
        {
            if (ResetOnEnable)
                StartCoroutine(Do());

            if (DoOn == Moment.Enable)
                Action();
        }

        /// <summary>
        /// With DoOn at FixedUpdate, Action repeats on every physics step and not just once.
        /// </summary>
        protected virtual void FixedUpdate()
        {
            if (DoOn == Moment.FixedUpdate)
                Action();
        }

	    public abstract void Action();
    }
}
