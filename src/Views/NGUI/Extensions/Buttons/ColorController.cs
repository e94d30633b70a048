/*
 * Drives a widget's colour from a StateController state. Normal uses the current preset colour,
 * while Active and Disabled use fixed colours. The state and preset setters only mark the
 * controller dirty, and Update applies the pending change once per frame through Execute, so
 * several calls in one frame resolve to the last. The tween flag set by the Force variants is
 * consumed by that single Execute.
 */
using System;
using System.Collections.Generic;
using Assets.Views.Base.Common.Buttons;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Buttons
{
	[DisallowMultipleComponent]
	public class ColorController : StateController
	{
		public Color Active = Color.white;
		public Color Disabled = Color.white;
		public List<Color> Presets;
		public float TweenDuration = 0.2f;
		public bool ResetStateOnDisable;

		private bool _isDirty;
		private bool _isTween;

		private UIWidget _widget;
		private TweenColor _tweenColor;

		protected void Start()
		{
			_widget = GetComponent<UIWidget>();

			if (_widget == null)
				throw new InvalidOperationException("ColorController needs UIWidget");

			if (Presets == null)
				Presets = new List<Color>();

			// Seeds the preset list with the widget's starting colour, so preset 0 restores it.
			if (Presets.Count == 0)
				Presets.Add(_widget.color);

			Execute();
		}

		protected void OnDisable()
		{
			if (_tweenColor == null || !ResetStateOnDisable)
				return;
			_tweenColor.Stop();
			_tweenColor.ResetOnEnable = true;
			// Returns to Normal without tweening. Update does not run while the component is
			// disabled, so the colour is applied on the first frame after re-enabling.
			SetStateAndForceTweenState(ChangableState.Normal, false);
		}

		protected void Update()
		{
			CheckAndRefresh();
		}

		private void CheckAndRefresh()
		{
			if (!_isDirty) return;
			Execute();
		}

		public override void Execute()
		{
			Color sourceColor;
			switch (State)
			{
				case ChangableState.Normal:
					// Falls back to the widget's current colour when the index is out of range,
					// which leaves the colour unchanged.
					sourceColor = CurrentPresetIndex < 0 || CurrentPresetIndex >= Presets.Count
						? _widget.color
						: Presets[CurrentPresetIndex];
					break;
				case ChangableState.Active:
					sourceColor = Active;
					break;
				case ChangableState.Disabled:
					sourceColor = Disabled;
					if (_tweenColor)
					{
						DestroyImmediate(_tweenColor);
					}
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			SetColor(sourceColor, _isTween);
			_isTween = false;
			_isDirty = false;
		}

		private void SetColor(Color color, bool tweened)
		{
			if (_widget == null) return;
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
			if (index >= Presets.Count || index < 0)
				return;
			CurrentPresetIndex = index;
			MarkAsDirty();
		}

		public override void SetState(ChangableState state)
		{
			if (State == state)
				return;
			State = state;
			MarkAsDirty();
		}

		public override void SetPresetAndForceTweenState(int index, bool tween)
		{
			// Unlike SetPreset, this ignores reselecting the current index. With three presets,
			// indices 3 and -1 are also rejected.
			if (CurrentPresetIndex == index || index >= Presets.Count || index < 0)
				return;
			CurrentPresetIndex = index;
			_isTween = tween;
			MarkAsDirty();
		}

		public override void SetStateAndForceTweenState(ChangableState state, bool tweenHsv)
		{
			if (State == state)
				return;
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
