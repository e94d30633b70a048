using System.Collections;
using Assets.Model.Base;
using UnityEngine;

namespace Assets.Views.NGUI.Controls
{
    /// <summary>
    /// Counting fps average value and save it to settings data containter.
    /// This component collects fps every frame and once per Frequency seconds makes an average value and saves it.
    /// </summary>
    public class BackgroundFpsCounter : MonoBehaviour
    {
        private float _accum;
        public float Frequency = 10.0f; // frqunecy to count fps
        /// <summary>
        /// Starts at 1 so the first sample, taken right away in Start, divides by a nonzero count.
        /// </summary>
        private int _frames = 1;

        #region unity events

        void Start()
        {
            StartCoroutine("CalcFps");
        }

        private void Update()
        {
            // Adds up per-frame rates scaled by timeScale; at timeScale 0 a frame adds nothing.
            if (Time.deltaTime > 0f)
                _accum += Time.timeScale / Time.deltaTime;
            ++_frames;
        }

        #endregion

        /// <summary>
        /// Each period the sum is averaged over the frames, both counters are reset, and the result
        /// is saved truncated to int. The first sample comes at start.
        /// </summary>
        protected IEnumerator CalcFps()
        {
            while (true)
            {
                if (_frames != 0)
                {
                    var fps = _accum/_frames;
                    _accum = 0;
                    _frames = 0;

                    AppModel.Settings.SetAverageFps((int)fps);
                }

                yield return new WaitForSeconds(Frequency);
            }
        }
    }
}
