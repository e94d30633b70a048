/*
 * Invokes the bound command when two clicks fall within Duration milliseconds of each other.
 */
using System;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.Commands
{
    [Serializable]
    [AddComponentMenu("NGUI/NData/OnDoubleClick Binding")]
    public class NguiOnDoubleClickBinding : NguiCommandBinding
    {
        private float _tappedTime;

        public float Duration = 400;

        public void OnClick()
        {
            // Seconds times 1000 gives milliseconds: clicks at 10.0 s and 10.3 s give 300, which
            // is below the default 400.
            var tap = (Time.realtimeSinceStartup - _tappedTime) * 1000;
            if (tap < Duration)
            {
                InvokeCommand();
            }
            _tappedTime = Time.realtimeSinceStartup;
        }
    }
}
