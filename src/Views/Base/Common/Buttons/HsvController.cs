/*
 * Applies an HSV value to a UISprite or to any IHsvChangeable on the same object, chosen from the
 * inherited state and preset index. Execute starts from the selected preset, or the current HSV
 * when the index is out of range. For Active or Disabled it then adjusts each channel by that
 * state's HsvState, replacing, adding or multiplying per channel. Setters only mark the component
 * dirty, and Update applies the result at most once per frame; a ForceTweenState call makes that
 * one change a tween. An IHsvChangeable takes priority over the sprite for both reading and
 * writing.
 */
using Assets.Views.Base.Common.Animations.Tweens;
using Assets.Views.Base.Common.Rendering;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Base.Common.Buttons
{
	/// <summary>
	/// Controls button hsv states and tween it when needed
	/// </summary>
	[DisallowMultipleComponent]
	public class HsvController : StateController
	{
		/// <summary>
		/// Defines semantics for additive hsv on <see cref="ChangableState"/>
		/// </summary>
		[Serializable]
		public class HsvState
		{
			/// <summary>
			/// How a state's value combines with the preset channel: Absolute replaces it, Relative
			/// adds to it, Multiply scales it.
			/// </summary>
			public enum HsvAddMode
			{
				Absolute,
				Relative,
				Multiply
			}

			/// <summary>
			/// With the default constructor all modes are Absolute, so the state replaces the color
			/// with hue 0, saturation 1, value 1.
			/// </summary>
			public Vector3 Hsv = new Vector3(0f, 1f, 1f);
			public HsvAddMode HMode;
			public HsvAddMode SMode;
			public HsvAddMode VMode;

			public HsvState()
			{
				
			}

			public HsvState(Vector3 hsv, HsvAddMode hMode = HsvAddMode.Absolute, HsvAddMode sMode = HsvAddMode.Absolute, HsvAddMode vMode = HsvAddMode.Absolute)
			{
				Hsv = hsv;
				HMode = hMode;
				SMode = sMode;
				VMode = vMode;
			}
		}

		private bool _isDirty;
		private bool _isTween;

		/// <summary>
		/// Filled from GetComponent&lt;UISprite&gt;, so a plain UIWidget is not picked up.
		/// </summary>
		private UIWidget _sprite;
		private IHsvChangeable _hsvChangeable;
		private TweenHsv _tweenHsv;

		/// <summary>
		/// Additive modifications for current <see cref="Presets"/> in <see cref="ChangableState.Active"/> state
		/// </summary>
		public HsvState Active = new HsvState(new Vector3(0f, 1.2f, 1.2f), HsvState.HsvAddMode.Relative, HsvState.HsvAddMode.Multiply, HsvState.HsvAddMode.Multiply);
		/// <summary>
		/// Additive modifications for current <see cref="Presets"/> in <see cref="ChangableState.Disabled"/> state
		/// </summary>
		public HsvState Disabled = new HsvState(new Vector3(0f, 0f, 0f), HsvState.HsvAddMode.Relative, HsvState.HsvAddMode.Absolute, HsvState.HsvAddMode.Relative);

		public List<Vector3> Presets;
		public float TweenDuration = .2f;
		public bool ResetStateOnDisable;

		/// <summary>
		/// Reads the IHsvChangeable first, then the sprite; it throws if Start has found neither.
		/// </summary>
		private Vector3 CurrentHsv
		{
			get
			{
				if(_hsvChangeable != null)
				{
					return _hsvChangeable.CurrentHsv;
				}
				if(_sprite)
				{
					return _sprite.Hsv;
				}
				throw new InvalidOperationException("HsvController Not initialized");
			}
		}

		protected void Start()
		{
			_sprite = GetComponent<UISprite>();
			_hsvChangeable = GetComponent(typeof(IHsvChangeable)) as IHsvChangeable;

			if (_sprite == null && _hsvChangeable == null)
			{
				throw new InvalidOperationException("HsvController needs UISprite or IHsvChangeable implementation");
			}

			if (Presets == null)
			{
				Presets = new List<Vector3>();
			}
			

			if (Presets.Count == 0)
			{
				// Preset 0 becomes the starting HSV, so Normal restores the original look.
				Presets.Add(CurrentHsv);
			}
			
			Execute();
		}

		protected void OnDisable()
		{
			// Acts only once a sprite tween has been started; it then stops it, flags it to reset
			// on enable, and queues Normal without a tween.
			if (_tweenHsv != null && ResetStateOnDisable)
			{
				_tweenHsv.Stop();
				_tweenHsv.ResetOnEnable = true;
				SetStateAndForceTweenState(ChangableState.Normal,false);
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

		/// <summary>
		/// Changes target state based on <see cref="ChangableState"/> and specified additive values
		/// </summary>
		public override void Execute()
		{
			// An out-of-range index falls back to the HSV currently shown, which the state
			// adjustment then modifies further.
			Vector3 hsv = CurrentPresetIndex >= 0 && CurrentPresetIndex < Presets.Count
						  ? Presets[CurrentPresetIndex]
						  : CurrentHsv;

			HsvState additiveHsv = null;

			switch (State)
			{
				case ChangableState.Normal:

					break;
				case ChangableState.Active:
					additiveHsv = Active;
					
					break;
				case ChangableState.Disabled:
					additiveHsv = Disabled;

					// Removes the last TweenHsv started here before the disabled value is applied.
					if (_tweenHsv)
					{
						DestroyImmediate(_tweenHsv);
					}
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			if (additiveHsv != null)
			{
				// A preset of (0.1, 0.5, 0.8) in Active with the default settings becomes (0.1,
				// 0.6, 0.96): hue plus 0, saturation and value times 1.2. The default Disabled
				// keeps hue and value and sets saturation to 0.
				ModifyValues(ref hsv, additiveHsv);
			}

			SetHsv(hsv, _isTween);

			_isTween = false;
			_isDirty = false;
		}

		private void SetHsv(Vector3 hsv, bool tweened)
		{
			if (_hsvChangeable != null)
			{
				if (tweened)
				{
					// An IHsvChangeable tweens itself from its current HSV; _tweenHsv is used only
					// on the sprite path.
					_hsvChangeable.SetHsv(_hsvChangeable.CurrentHsv, hsv, TweenDuration, null);
				}
				else
				{
					_hsvChangeable.SetHsv(hsv);
				}
			}
			else if (_sprite != null )
			{
				if (tweened)
				{
					_tweenHsv = TweenHsv.Begin(gameObject, TweenDuration, hsv);
				}
				else
				{
					_sprite.Hsv = hsv;
				}
			}
		}

		public override void SetPreset(int index)
		{
			// Out-of-range indexes are ignored; the current index still marks dirty and never
			// tweens.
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
			// Ignores the current index and out-of-range indexes; the tween flag is stored only
			// when the preset actually changes.
			if (CurrentPresetIndex != index && index < Presets.Count && index >= 0)
			{
				CurrentPresetIndex = index;
				_isTween = tween;
				MarkAsDirty();
			}
		}

		public override void SetStateAndForceTweenState(ChangableState state, bool tweenHsv)
		{
			// Repeating the current state changes nothing, including the tween flag.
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

		private static void ModifyValues(ref Vector3 hsv, HsvState additionalHsv)
		{
			hsv.x = ModifyValue(additionalHsv.HMode, hsv.x, additionalHsv.Hsv.x);
			hsv.y = ModifyValue(additionalHsv.SMode, hsv.y, additionalHsv.Hsv.y);
			hsv.z = ModifyValue(additionalHsv.VMode, hsv.z, additionalHsv.Hsv.z);
		}

		private static float ModifyValue(HsvState.HsvAddMode mode, float value, float bonus)
		{
			// For value 0.5 and bonus 1.2: Absolute gives 1.2, Relative 1.7, Multiply 0.6.
			switch (mode)
			{
				case HsvState.HsvAddMode.Absolute:
					return bonus;
				case HsvState.HsvAddMode.Relative:
					return value + bonus;
				case HsvState.HsvAddMode.Multiply:
					return value * bonus;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
