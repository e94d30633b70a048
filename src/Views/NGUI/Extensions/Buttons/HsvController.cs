/*
 * Drives hue, saturation and brightness from a StateController state. It writes to an
 * IHsvChangeable component when one is present and otherwise to the object's UISprite. Execute
 * takes the current preset, or the live HSV if the index is out of range, and applies the Active
 * or Disabled modifier per channel as an absolute value, an addition or a multiplication. Setters
 * only mark the controller dirty, and LateUpdate applies the result once per frame, tweening when
 * a Force variant asked for it.
 */
using System;
using System.Collections.Generic;
using Assets.Views.Base.Common.Buttons;
using Assets.Views.Base.Common.Rendering;
using Assets.Views.NGUI.Extensions.Animations.Tweens;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Buttons
{
	[DisallowMultipleComponent]
	public class HsvController : StateController
	{
		[Serializable]
		public class HsvState
		{
			public enum HsvAddMode { Absolute, Relative, Multiply }
			/// <summary>
			/// Each mode defaults to Absolute, so a plain HsvState sets hue 0, saturation 1 and
			/// brightness 1.
			/// </summary>
			public Vector3 Hsv = new Vector3(0, 1, 1);
			public HsvAddMode HMode;
			public HsvAddMode SMode;
			public HsvAddMode VMode;

			public HsvState() { }

			public HsvState(Vector3 hsv, HsvAddMode hMode = HsvAddMode.Absolute, HsvAddMode sMode = HsvAddMode.Absolute, HsvAddMode vMode = HsvAddMode.Absolute)
			{
				Hsv = hsv;
				HMode = hMode;
				SMode = sMode;
				VMode = vMode;
			}
		}

		/// <summary>
		/// For example, a base of (0.1, 0.8, 1.0) becomes (0.1, 0.96, 1.2) when Active. Disabled
		/// keeps hue and brightness and sets saturation to 0.
		/// </summary>
		public HsvState Active = new HsvState(new Vector3(0, 1.2f, 1.2f), HsvState.HsvAddMode.Relative, HsvState.HsvAddMode.Multiply, HsvState.HsvAddMode.Multiply);
		public HsvState Disabled = new HsvState(new Vector3(0, 0, 0), HsvState.HsvAddMode.Relative, HsvState.HsvAddMode.Absolute, HsvState.HsvAddMode.Relative);
		public List<Vector3> Presets;

		public float TweenDuration = 0.2f;

		public bool ResetStateOnDisable;

		private bool _isDirty;
		private bool _isTween;
	
		private UIWidget _sprite;
		private IHsvChangeable _hsvChangeable;
		private TweenHsv _tweenHsv;

		//using widget hsv if no IHsvChangeable
		private Vector3 CurrentHsv
		{
			get
			{
				// IHsvChangeable takes priority over the sprite, matching the order in which
				// SetHsv writes.
				if(_hsvChangeable != null)
					return _hsvChangeable.CurrentHsv;
				if (_sprite)
					return _sprite.Hsv;
				throw new InvalidOperationException("HsvController Not initialized");
			}
		}

		protected void Start()
		{
			_sprite = GetComponent<UISprite>();
			_hsvChangeable = GetComponent(typeof (IHsvChangeable)) as IHsvChangeable;

			if(_sprite == null && _hsvChangeable == null)
				throw new InvalidOperationException("HsvController needs UISprite or IHsvChangeable implementation");

			if (Presets == null)
				Presets = new List<Vector3>();

			// Seeds preset 0 with the starting HSV, so Normal restores it.
			if (Presets.Count == 0)
				Presets.Add(CurrentHsv);
			Execute();
		}

		protected void OnDisable()
		{
		    // Acts only when a sprite tween exists and ResetStateOnDisable is set. The tween is
		    // stopped and told to reset on enable, and the state returns to Normal without
		    // tweening, applied in the first LateUpdate after re-enabling.
		    if (_tweenHsv == null || !ResetStateOnDisable)
		        return;
		    _tweenHsv.Stop();
		    _tweenHsv.ResetOnEnable = true;
		    SetStateAndForceTweenState(ChangableState.Normal, false);
		}

		protected void LateUpdate()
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
			var sourceHsv = CurrentPresetIndex < 0 || CurrentPresetIndex >= Presets.Count ? CurrentHsv : Presets[CurrentPresetIndex];
			HsvState bonusHsv = null;

			switch (State)
			{
				case ChangableState.Normal:
					break;
				case ChangableState.Active:
					bonusHsv = Active;
					break;
				case ChangableState.Disabled:
					bonusHsv = Disabled;
					// Removes the existing sprite tween when entering Disabled; a new tween is
					// created only if this change was requested with tweening.
					if (_tweenHsv)
					{
						DestroyImmediate(_tweenHsv);
					}
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			if (bonusHsv != null)
			{
				ModifyValues(ref sourceHsv, bonusHsv);
			}

			SetHsv(sourceHsv, _isTween);
			_isTween = false;
			_isDirty = false;
		}

		private void SetHsv(Vector3 hsv, bool tweened)
		{
            // Stopping the previous tween first keeps it from overwriting the value written here.
            if (_tweenHsv)
            {
                _tweenHsv.Stop();
            }

            if (_hsvChangeable != null)
            {
                if (tweened)
                {
                    // IHsvChangeable tweens from its own current HSV to the target over
                    // TweenDuration.
                    _hsvChangeable.SetHsv(_hsvChangeable.CurrentHsv, hsv, TweenDuration, null);
                }
                else
                {
                    _hsvChangeable.SetHsv(hsv);
                }
            }
            else if(_sprite != null)
			{
				if(tweened)
				{
					_tweenHsv = TweenHsv.Begin(gameObject, TweenDuration, hsv);
				}else
				{
					_sprite.Hsv = hsv;
				}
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
			// Reselecting the current preset is ignored here, while SetPreset accepts it.
			if(CurrentPresetIndex == index || index >= Presets.Count || index < 0)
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

		private static void ModifyValues(ref Vector3 hsv, HsvState additionalHsv)
		{
			hsv.x = ModifyValue(additionalHsv.HMode, hsv.x, additionalHsv.Hsv.x);
			hsv.y = ModifyValue(additionalHsv.SMode, hsv.y, additionalHsv.Hsv.y);
			hsv.z = ModifyValue(additionalHsv.VMode, hsv.z, additionalHsv.Hsv.z);
		}

		private static float ModifyValue(HsvState.HsvAddMode mode, float value, float bonus)
		{
			// For example, value 0.8 with bonus 1.2 gives 1.2 for Absolute, 2.0 for Relative and
			// 0.96 for Multiply.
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
