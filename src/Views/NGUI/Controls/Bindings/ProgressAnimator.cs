/*
 * Drives an IProgressBar from a bound current value and an optional remaining-time property,
 * advancing the bar each frame at a speed that reaches 1 when the time runs out. When a finish
 * clip is configured, the fill is timed to finish one clip length early. If too little time
 * remains for that, the clip starts partway through instead. Both properties feed OnChange, which
 * recomputes Speed; Update applies Speed and starts the looping finish clip once the bar is full.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.UI;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.Bindings
{
    public class ProgressAnimator : Binding
    {
        protected IProgressBar ProgressReceiver;
        protected Property<float> LeftTime;
        protected Property<float> CurrentValue;
        /// <summary>
        /// Fill gained per second, applied in Update.
        /// </summary>
        protected float Speed;
        protected float NormalizationDeltaTime = 1f;
        protected float PastTime = -1;

        public BindingPath LeftTimePath;
        public Animation AnimatedObject;
        public string FinishAnimName;
        private bool _isFinished;

        #region Overrides
        protected override void RegisterPaths()
        {
            base.RegisterPaths();

            RegisterPath(ref LeftTimePath);
        }

        protected override void OnAwake()
        {
            ProgressReceiver = gameObject.GetComponent(typeof(IProgressBar)) as IProgressBar;
        }

        protected override void Bind()
        {
            CurrentValue = FindProperty<float>(Path);
            if (CurrentValue != null)
            {
                CurrentValue.OnChange += OnChange;
            }

            LeftTime = FindProperty<float>(LeftTimePath);
            if (LeftTime != null)
            {
                LeftTime.OnChange += OnChange;
            }
        }

        protected override void Unbind()
        {
            if (LeftTime != null)
            {
                LeftTime.OnChange -= OnChange;
                LeftTime = null;
            }
            if (CurrentValue != null)
            {
                CurrentValue.OnChange -= OnChange;
                CurrentValue = null;
            }
        }

        protected override void OnChange()
        {
            if (CurrentValue == null)
            {
                return;
            }

            // When the finish clip handled the timing, the plain calculation below is skipped.
            if (!CalculateValuesWithAnim())
            {
                // With a value of 0.4 and 30 seconds left, Speed is 0.6 / 30 = 0.02 per second.
                // Without a positive remaining time, Speed keeps its previous value.
                if (LeftTime != null && LeftTime > 0)
                {
                    Speed = (1 - CurrentValue) / LeftTime;
                }
                // The bar snaps to the bound value, and Update continues from there.
                ProgressReceiver.Value = CurrentValue.Value;
            }

            base.OnChange();
        }
        #endregion

        private bool CalculateValuesWithAnim()
        {
            // Returns false whenever there is no usable clip or no positive remaining time, which
            // makes OnChange fall back to plain timing.
            if (!AnimatedObject || string.IsNullOrEmpty(FinishAnimName) || !AnimatedObject.GetComponent<Animation>() ||
                !AnimatedObject.GetComponent<Animation>().GetClip(FinishAnimName) || LeftTime == null || LeftTime <= 0)
            {
                return false;
            }

            var clipTime = AnimatedObject.GetComponent<Animation>().GetClip(FinishAnimName).length;
            // Time left once the clip length is reserved: 10 seconds left with a 2 second clip
            // leaves 8.
            var leftTimeWOAnimTime = LeftTime.Value - clipTime;
            // With 1.5 seconds left and a 2 second clip the result is -0.5. The clip starts 0.5
            // seconds in so that it ends as the time runs out, and the bar is shown full.
            if (leftTimeWOAnimTime <= 0)
            {
                AnimatedObject.GetComponent<Animation>().Play(FinishAnimName);
                // The clip time must be set after Play, because that is when the named state is
                // started.
                AnimatedObject.GetComponent<Animation>()[FinishAnimName].time = Mathf.Abs(leftTimeWOAnimTime);
                ProgressReceiver.Value = 1f;
                // Marked finished so Update does not queue the clip a second time.
                _isFinished = true;
            }
            else
            {
                var scaleSpeed = (1f - CurrentValue) / leftTimeWOAnimTime;
                ProgressReceiver.Value = CurrentValue;
                Speed = scaleSpeed;
                _isFinished = false;
            }

            return true;
        }

        protected void Update()
        {
            // A NaN value would make every later addition NaN, so it is reset to 0 first.
            if (float.IsNaN(ProgressReceiver.Value))
            {
                ProgressReceiver.Value = 0;
            }

            // Scaling by Time.deltaTime keeps the fill rate per second independent of frame rate.
            ProgressReceiver.Value += Speed * Time.deltaTime;

            // Starts the finish clip once, when the bar first reaches full and the clip was not
            // already started by CalculateValuesWithAnim.
            if (ProgressReceiver.Value >= 1 && AnimatedObject && AnimatedObject.GetComponent<Animation>() &&
                AnimatedObject.GetComponent<Animation>().GetClip(FinishAnimName) && !_isFinished)
            {
                var animState = AnimatedObject.GetComponent<Animation>().PlayQueued
                    (FinishAnimName, QueueMode.PlayNow);
                animState.wrapMode = WrapMode.Loop;
                _isFinished = true;
            }
        }
    }
}
