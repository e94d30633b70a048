/*
 * Two-way binding between an integer property and a UIInput, with optional max, stop and min
 * properties that clamp what the user types. Input events go through OnInputChanged, which parses
 * the text and hands it to SetValue for clamping. SetNewValue writes the property and echoes the
 * value to the input and any UITextAdapter. Changes from the property side arrive in OnChange,
 * which raises OnValueChange and refreshes both displays.
 */
using Assets.Dependencies.NGUI.Scripts.UI;
using Assets.ViewModel.Base.Common.Contextes.Core;
using System;
using System.Globalization;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.UI.Text
{
	[AddComponentMenu("NGUI/NData/Numeric Text Binding")]
	[RequireComponent(typeof(UIInput))]
	public class NumericTextBinding : Assets.Views.Base.Common.Binding.Core.NguiBinding
	{
		public event Action<int> OnValueChange;
		public string Format = "{0}";

		public Assets.Views.Base.Common.Binding.Core.BindingPath MinPath;
		public Assets.Views.Base.Common.Binding.Core.BindingPath StopPath;
		public Assets.Views.Base.Common.Binding.Core.BindingPath MaxPath;

		public bool ValidaeOnSubmitOnly = false;

		private Property<int> _targetProperty;
		private Property<int> _targetMaxProperty;
		private Property<int> _targetStopProperty;
		private Property<int> _targetMinProperty;

		private UIInput _UiInputReceiver;
		private UITextAdapter _UiLabelReceiver;

		protected virtual string LocalizedFormat
		{
			get { return Assets.Views.Base.Common.Binding.Utils.NguiUtils.LocalizeFormat(this.Format); }
		}

		protected override void OnAwake ()
		{
			base.OnAwake ();

			_UiInputReceiver = gameObject.GetComponent<UIInput>();
			
			_UiLabelReceiver = gameObject.GetComponent<UITextAdapter>();
			
			// Both handlers are always registered; the ValidaeOnSubmitOnly check inside each
			// decides which one acts, so exactly one of submit or edit triggers validation.
			_UiInputReceiver.onSubmit.Add(new EventDelegate(InputOnSubmit));
			_UiInputReceiver.onChange.Add(new EventDelegate(InputOnChange));
		}

		protected void InputOnSubmit()
		{
			if(ValidaeOnSubmitOnly == false)
				return;
			
			OnInputChanged();
		}

		protected void InputOnChange()
		{
			if(ValidaeOnSubmitOnly == true)
				return;
			
			OnInputChanged();
		}

		protected override void RegisterPaths ()
		{
			base.RegisterPaths ();
			RegisterNotEmptyPath(MinPath);
			RegisterNotEmptyPath(StopPath);
			RegisterNotEmptyPath(MaxPath);
		}

		protected override void Unbind()
		{
			Unsubscribe(ref _targetProperty);
			Unsubscribe(ref _targetMaxProperty);
			Unsubscribe(ref _targetStopProperty);
			Unsubscribe(ref _targetMinProperty);
		}

		protected override void Bind()
		{
			_targetMaxProperty = this.FindProperty<int>(MaxPath);
			// Only the stop lookup is guarded by an emptiness check; max and min are looked up
			// directly.
			if(StopPath.Empty == false)
			{
				_targetStopProperty = this.FindProperty<int>(StopPath);
			}
			_targetMinProperty = this.FindProperty<int>(MinPath);

			_targetProperty = FindProperty<int>(Path);
		
			if (_targetProperty != null)
			{
				_targetProperty.OnChange += OnChange;
			}
		}

		public void SetValue(int newValue)
		{
			// Upper limits apply only when a max property is bound, and a stop property, if
			// present, is checked before max. With stop 50 and max 100, typing 70 gives 50, while
			// typing 40 passes on to the min check.
			if(_targetMaxProperty != null)
			{
				if(_targetStopProperty != null &&
				   newValue > _targetStopProperty)
				{
					// The input text is overwritten with the clamped value, in invariant culture,
					// so the field shows what was actually accepted.
					_UiInputReceiver.value = _targetStopProperty.Value.ToString(CultureInfo.InvariantCulture);
					SetNewValue(_targetStopProperty.Value);
					return ;
				}
				else if(newValue > _targetMaxProperty)
				{
					_UiInputReceiver.value = _targetMaxProperty.Value.ToString(CultureInfo.InvariantCulture);
					SetNewValue(_targetMaxProperty.Value);
					return ;
				}
			}
			// Min is checked after the upper limits, so a value below min is raised to min. With
			// min 1, typing 0 gives 1.
			if(_targetMinProperty != null &&
			   newValue < _targetMinProperty)
			{
				_UiInputReceiver.value = _targetMinProperty.Value.ToString(CultureInfo.InvariantCulture);
				SetNewValue(_targetMinProperty.Value);
				return ;
			}
			SetNewValue(newValue);
		}
		
		private void SetNewValue(int newValue)
		{
			// Nothing is written or displayed while the target property is unbound.
			if(_targetProperty != null)
			{
				_targetProperty.Set(newValue);
				ApplyNewValue(newValue);
			}
		}

		protected override void OnChange()
		{
			if (_targetProperty == null)
				return;

			var newValue = _targetProperty.Value;
			// Subscribers receive the new value before the input and label are refreshed.
			if (OnValueChange != null)
			{
				OnValueChange(newValue);
			}

			ApplyNewValue(newValue);

			base.OnChange();
		}

		protected void OnInputChanged()
		{
			var inputValue = _UiInputReceiver.value;
			int intValue;
			double doubleValue;
			// Integer parsing is tried first, and only text that fails it but parses as a double
			// is truncated toward zero: "12.9" becomes 12 and "-3.7" becomes -3. Text that parses
			// as neither leaves intValue at 0, so SetValue(0) runs and the min check may still
			// raise it.
			if (!Int32.TryParse(inputValue, out intValue) &&
			    Double.TryParse(inputValue, out doubleValue))
			{
				SetValue((int)doubleValue);
			}
			else
			{
				SetValue(intValue);
			}
		}

		/// <summary>
		/// Writes the same invariant-culture digits to the input field and the text adapter, each
		/// only if it was found on the GameObject.
		/// </summary>
		protected virtual void ApplyNewValue(int newValue)
		{
			if(_UiInputReceiver != null)
			{
				_UiInputReceiver.value = newValue.ToString(CultureInfo.InvariantCulture);
			}
			if(_UiLabelReceiver != null)
			{
				_UiLabelReceiver.text = newValue.ToString(CultureInfo.InvariantCulture);
			}
		}
	}
}
