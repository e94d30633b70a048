/*
 * Sets a UIWidget's color from the inherited state and preset index: Normal uses the selected
 * preset, while Active and Disabled use fixed colors. Setters only record the change and mark the
 * component dirty. Update then applies it through Execute at most once per frame, directly or,
 * after a ForceTweenState call, through TweenColor for that one change. Start needs a UIWidget on
 * the same object, seeds an empty preset list with the widget's color, and applies the initial
 * state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Base.Common.Buttons
{
	/// <summary>
	/// Changes <see cref="UIWidget.color"/> using <see cref="TweenColor"/>, based on current <see cref="ChangableState"/>
	/// </summary>
	[DisallowMultipleComponent]
	public class ColorController : StateController
	{
		/// <summary>
		/// Color when target state is active
		/// </summary>
		public Color Active = Color.white;
		/// <summary>
		/// Color when target state is disabled
		/// </summary>
		public Color Disabled = Color.white;

		public List<Color> Presets;
		public float TweenDuration = .2f;
		public bool ResetStateOnDisable;


		private bool _isDirty;
		/// <summary>
		/// Set only by the ForceTweenState methods and cleared after each Execute, so a tween
		/// covers a single change.
		/// </summary>
		private bool _isTween;

		private UIWidget _widget;
		private TweenColor _tweenColor;

		protected void Start()
		{
			_widget = GetComponent<UIWidget>();

			if (_widget == null)
			{
				throw new InvalidOperationException("ColorController needs UIWidget");
			}

			if (Presets == null)
			{
				Presets = new List<Color>();
			}


			if (Presets.Count == 0)
			{
				// Preset 0 becomes the widget's own color, so Normal restores the starting look.
				Presets.Add(_widget.color);
			}

			Execute();
		}

		protected void OnDisable()
		{
			// Acts only once a tween has been started. It stops the tween, flags it to reset on
			// enable, and queues Normal without a tween; Update applies that after the component
			// is enabled again.
			if (_tweenColor != null && ResetStateOnDisable)
			{
				_tweenColor.Stop();
				_tweenColor.ResetOnEnable = true;
				SetStateAndForceTweenState(ChangableState.Normal, false);
			}
		}

		protected void Update()
		{
			CheckAndRefresh();
		}

		private void CheckAndRefresh()
		{
			if (_isDirty)
			{
				Execute();
			}
		}

		public override void Execute()
		{
			Color color;

			switch (State)
			{
				case ChangableState.Normal:
					// An out-of-range index keeps the widget's current color.
					color = CurrentPresetIndex >= 0 && CurrentPresetIndex < Presets.Count
						? Presets[CurrentPresetIndex]
						: _widget.color;
					break;
				case ChangableState.Active:
					color = Active;
					break;
				case ChangableState.Disabled:
					color = Disabled;

					// Removes the last TweenColor started here before the disabled color is
					// applied.
					if (_tweenColor)
					{
						DestroyImmediate(_tweenColor);
					}
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			SetColor(color, _isTween);

			_isTween = false;
			_isDirty = false;
		}

		private void SetColor(Color color, bool tweened)
		{
			if (_widget == null)
			{
				return;
			}


			if (tweened)
			{
				_tweenColor = TweenColor.Begin(gameObject, TweenDuration, color);
			}
			else
			{
				_widget.color = color;
			}
		}

		public override void SetPreset(int index)
		{
			// Out-of-range indexes are ignored. Unlike SetPresetAndForceTweenState, it marks dirty
			// even for the current index and never tweens.
			if (index < Presets.Count && index >= 0)
			{
				CurrentPresetIndex = index;
				MarkAsDirty();
			}
		}

		public override void SetState(ChangableState state)
		{
			if (State == state)
			{
				return;
			}

			State = state;
			MarkAsDirty();
		}

		public override void SetPresetAndForceTweenState(int index, bool tween)
		{
			if (CurrentPresetIndex != index && index < Presets.Count && index >= 0)
			{
				CurrentPresetIndex = index;
				_isTween = tween;
				MarkAsDirty();
			}
		}

		public override void SetStateAndForceTweenState(ChangableState state, bool tweenHsv)
		{
			// The tween flag is recorded only on a real change. For example, Normal to Active with
			// true fades to the Active color over TweenDuration on the next Update.
			if (State == state)
			{
				return;
			}
			State = state;
			_isTween = tweenHsv;
			MarkAsDirty();
		}

		private void MarkAsDirty()
		{
			_isDirty = true;
		}
	}
}
