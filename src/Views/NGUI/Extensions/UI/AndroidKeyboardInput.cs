/*
 * Links a UIText label to the Android text input. Open copies the label text into _text and hands
 * it to AndroidInputManager as multi-line input with an Ok button, passing this object as
 * listener, and then marks the keyboard as shown. The listener methods do the rest:
 * OnKeyboardSizeChange relays size changes and records the offset while shown, and OnRecieve takes
 * the final text on Ok or Cancel, hides, and raises OnChange and OnButtonClick.
 */
using System;
using Assets.Views.Base.Common.VirtualInput;
using Assets.Views.NGUI.Extensions.UI.Text;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.UI
{
	public class AndroidKeyboardInput : MonoBehaviour, IAndroidInputListener
	{
		public UIText Label;

		public StyleType Style;

		private string _text;

		private Action<int> _keyboardSizeChanged;

		private Action _change;

		private Action<AndroidInputButton> _buttonClick;

		/// <summary>
		/// The events keep explicit delegate fields so code in this class can test them for null
		/// and invoke them directly.
		/// </summary>
		public event Action<int> OnKeyboardSizeChanged
		{
			add
			{
				_keyboardSizeChanged = (Action<int>)Delegate.Combine(_keyboardSizeChanged, value);
			}
			remove
			{
				_keyboardSizeChanged = (Action<int>)Delegate.Remove(_keyboardSizeChanged, value);
			}
		}

		public event Action OnChange
		{
			add
			{
				_change = (Action)Delegate.Combine(_change, value);
			}
			remove
			{
				_change = (Action)Delegate.Remove(_change, value);
			}
		}

		public event Action<AndroidInputButton> OnButtonClick
		{
			add
			{
				_buttonClick = (Action<AndroidInputButton>)Delegate.Combine(_buttonClick, value);
			}
			remove
			{
				_buttonClick = (Action<AndroidInputButton>)Delegate.Remove(_buttonClick, value);
			}
		}

		public bool IsShow
		{
			get;
			set;
		}

		public int OffsetY
		{
			get;
			private set;
		}

		public bool Locked
		{
			get;
			set;
		}

		/// <summary>
		/// Setting Text also writes the label when one is set; _text keeps the value even without a
		/// label.
		/// </summary>
		public string Text
		{
			get
			{
				return _text;
			}
			set
			{
				_text = value;
				if ((bool)Label)
				{
					Label.text = value;
				}
			}
		}

		/// <summary>
		/// Unity calls Reset when the component is added or reset in the editor; it fills an empty
		/// Label from the same object.
		/// </summary>
		protected void Reset()
		{
			if (!Label)
			{
				Label = GetComponent<UIText>();
			}
		}

		public void OnClick()
		{
			Open();
		}

		public void Open()
		{
			if ((bool)Label)
			{
				_text = Label.text;
			}
			AndroidInputManager.Open(this, _text, AndroidInputButton.Ok, AndroidInputType.MultiLine, Style);
			// The keyboard size known right after opening is recorded and relayed at once.
			OnOpen(AndroidInputManager.KeyboardSize);
		}

		public void OnRecieve(AndroidInputButton button, string text)
		{
			Locked = false;
			// Taken before Text is assigned below, since afterwards it would always be false for
			// Ok and Cancel.
			bool textChanged = Text != text;
			switch (button)
			{
			// Copy leaves the text and visibility as they are, yet the events below still fire;
			// any button not listed throws before any event is raised.
			case AndroidInputButton.Copy:
				break;
			case AndroidInputButton.Ok:
			case AndroidInputButton.Cancel:
				Text = text;
				IsShow = false;
				// IsShow is already false here, so this passes on the last offset recorded while
				// shown without overwriting it.
				OnKeyboardSizeChange(OffsetY);
				break;
			default:
				throw new ArgumentOutOfRangeException("button");
			}
			if (_change != null && textChanged)
			{
				_change();
			}
			if (_buttonClick != null)
			{
				_buttonClick(button);
			}
		}

		private void OnOpen(int size)
		{
			IsShow = true;
			OnKeyboardSizeChange(size);
		}

		public void OnKeyboardSizeChange(int size)
		{
			// Sizes that arrive while hidden still reach subscribers but leave OffsetY unchanged.
			if (IsShow)
			{
				OffsetY = size;
			}
			if (_keyboardSizeChanged != null)
			{
				_keyboardSizeChanged(size);
			}
		}
	}
}
