/*
 * Invokes the command when two clicks come less than Duration milliseconds apart, for example 0.3
 * s apart with Duration 400. Every click restarts the timer, so three quick clicks invoke it
 * twice.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Bindings.Commands
{
    public class OnDoubleClickBinding : Core.CommandBinding
    {
        public float Duration = 400;

        private float _tappedTime;

        public void OnClick()
        {
            var deltaTime = (Time.realtimeSinceStartup - _tappedTime) * 1000f;
            if (deltaTime < Duration)
            {
                InvokeCommand();
            }
            _tappedTime = Time.realtimeSinceStartup;
        }
    }
}
