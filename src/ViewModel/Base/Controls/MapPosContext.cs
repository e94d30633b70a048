/*
 * Handles an on-screen keypad for entering map X and Y coordinates or a tower index, then hands
 * the chosen point to the callback given through Set. SelectedInput picks which field the digit,
 * backspace, minus and clear buttons edit; each field keeps an integer in a private field that is
 * mirrored into a string property. X and Y may be negative, and the RememberMinus flags carry a
 * minus typed before any digit. OnApply either resolves a nonzero tower index to a position
 * through a server command or passes X and Y straight to the callback.
 */
using System;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls
{
	public class MapPosContext : SimpleContext
	{
		public enum Inputs
		{
			X,
			Y,
			Tower
		}

		/// <summary>
		/// Caps the magnitude of every field, so the next value*10+digit is at most 500009 and
		/// never overflows int.
		/// </summary>
		protected const int Limit = 50000;

		private int _x;

		private int _y;

		private int _tower;

		/// <summary>
		/// Set when minus is pressed on a zero value, so that the next digit typed becomes
		/// negative.
		/// </summary>
		protected bool RememberMinusX;

		protected bool RememberMinusY;

		public readonly StringProperty X = new StringProperty("0");

		public readonly StringProperty Y = new StringProperty("0");

		public readonly StringProperty Tower = new StringProperty();

		public readonly IntProperty SelectedInput = new IntProperty();

		public readonly BoolProperty IsShowMapPosInput = new BoolProperty();

		public readonly BoolProperty BlockInput = new BoolProperty();

		private Action<int, int> _onApply;

		public MapPosContext()
			: base()
		{
		}

		protected override void OnEnabled()
		{
			this.SelectedInput.Set((int)Inputs.X);
			this.IsShowMapPosInput.Set(false);
		}

		public MapPosContext Set(Action<int, int> func)
		{
			this._onApply = func;
			return this;
		}

		protected void AddDigit(int digit)
		{
			switch ((Inputs)this.SelectedInput.Value)
			{
			case Inputs.X:
				this.AddDigit(digit, this.X, ref this._x, ref this.RememberMinusX);
				break;
			case Inputs.Y:
				this.AddDigit(digit, this.Y, ref this._y, ref this.RememberMinusY);
				break;
			case Inputs.Tower:
				// Example: 6000 followed by digit 5 gives 60005, which is clamped to 50000.
				this._tower = this._tower * 10 + digit;
				if (this._tower > Limit)
				{
					this._tower = Limit;
				}
				this.Tower.Set(this._tower);
				break;
			}
		}

		protected void AddDigit(int digit, StringProperty prop, ref int val, ref bool rememberMinus)
		{
			if (val < 0)
			{
				rememberMinus = true;
			}
			// The digit is appended to the magnitude and the sign is restored afterwards. For
			// example, -12 with digit 3 sets rememberMinus, becomes 123, then -123; a remembered
			// minus on zero turns digit 4 into -4.
			val = Math.Abs(val) * 10 + digit;
			if (Math.Abs(val) > Limit)
			{
				val = Limit;
			}
			if (rememberMinus)
			{
				val = -val;
				rememberMinus = false;
			}
			prop.Set(val);
		}

		protected void RemoveDigit()
		{
			switch ((Inputs)this.SelectedInput.Value)
			{
			case Inputs.X:
			{
				// A zero value cannot be negative, so any leftover remembered minus is dropped
				// first.
				if (this._x == 0)
				{
					this.RememberMinusX = false;
				}
				bool wasNegative = this._x < 0 || this.RememberMinusX;
				// Integer division truncates toward zero, so -7 becomes 0; OnClickMinus then shows
				// "-" and remembers the sign, so the sign survives deleting the last digit.
				this._x /= 10;
				this.X.Set(this._x);
				if (wasNegative && this._x == 0)
				{
					this.OnClickMinus();
				}
				break;
			}
			case Inputs.Y:
			{
				if (this._y == 0)
				{
					this.RememberMinusY = false;
				}
				bool wasNegative = this._y < 0 || this.RememberMinusY;
				this._y /= 10;
				this.Y.Set(this._y);
				if (wasNegative && this._y == 0)
				{
					this.OnClickMinus();
				}
				break;
			}
			case Inputs.Tower:
				this._tower /= 10;
				this.Tower.Set(this._tower);
				break;
			}
		}

		public void OnClickMinus()
		{
			// Flips the sign of the selected coordinate; on zero, the field shows "-" and the sign
			// is kept for the next digit. The tower index has no case here, so minus has no effect
			// on it.
			switch (this.SelectedInput.Value)
			{
			case (int)Inputs.X:
			{
				this._x = -this._x;
				string text = this._x.ToString();
				if (this._x == 0)
				{
					text = "-";
					this.RememberMinusX = true;
				}
				this.X.Set(text);
				break;
			}
			case (int)Inputs.Y:
			{
				this._y = -this._y;
				string text = this._y.ToString();
				if (this._y == 0)
				{
					text = "-";
					this.RememberMinusY = true;
				}
				this.Y.Set(text);
				break;
			}
			}
		}

		public void OnClickBackspace()
		{
			this.RemoveDigit();
		}

		public void OnClearCoord()
		{
			switch (this.SelectedInput.Value)
			{
			case (int)Inputs.X:
				this.X.Set(this._x = 0);
				break;
			case (int)Inputs.Y:
				this.Y.Set(this._y = 0);
				break;
			case (int)Inputs.Tower:
				this.Tower.Set(this._tower = 0);
				break;
			}
		}

		protected void OnClearAll()
		{
			this.X.Set(this._x = 0);
			this.Y.Set(this._y = 0);
			this.Tower.Set(this._tower = 0);
		}

		public void OnEnterX()
		{
			this.SelectedInput.Set((int)Inputs.X);
		}

		public void OnEnterTowerIndex()
		{
			this.SelectedInput.Set((int)Inputs.Tower);
		}

		public void OnEnterY()
		{
			this.SelectedInput.Set((int)Inputs.Y);
		}

		public void OnApply()
		{
			// Any tower text other than "0" takes priority over X and Y.
			if (this.Tower.Value != "0")
			{
				int towerNumber ;
				// The server lookup runs only for a parseable index. Its callback passes the
				// response's X and Y as ints or shows the localized tower-not-found message, and
				// it hides the panel in both cases.
				if(int.TryParse(this.Tower.Value, out towerNumber))
				{
					new GetLocationPositionCmd(towerNumber).IfOk(delegate(IGameCmd cmd)
					{
						GetLocationPositionCmd getLocationPositionCmd = cmd as GetLocationPositionCmd;
						if (getLocationPositionCmd != null && getLocationPositionCmd.Response.Dto != null)
						{
							this._onApply((int)getLocationPositionCmd.Response.Dto.X, (int)getLocationPositionCmd.Response.Dto.Y);
						}
						else
						{
							AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-alert-towerNotFound", new object[]
							{
								this.Tower.Value
							}), DialogResult.Ok, true, null, null, null);
						}
						this.OnHide();
					}).Execute();
				}
				else
				{
					// An unparseable index shows the same message but leaves the panel open.
					AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-alert-towerNotFound", new object[]
					{
						this.Tower.Value
					}), DialogResult.Ok, true, null, null, null);
				}
			}			
			else
			{
				// The callback is used without a check here, so Set must have been called first.
				this._onApply(this._x, this._y);
				this.OnHide();
			}
		}

		public void OnShowHide()
		{
			// Opening the panel starts a fresh entry on X with all three values cleared; closing
			// it keeps the values.
			this.IsShowMapPosInput.Set(!this.IsShowMapPosInput);
			if (this.IsShowMapPosInput)
			{
				this.SelectedInput.Set((int)Inputs.X);
				this.OnClearAll();
			}
		}

		public void OnHide()
		{
			this.IsShowMapPosInput.Set(false);
		}

		/// <summary>
		/// Keypad buttons: each one passes its digit to AddDigit for the selected field.
		/// </summary>
		public void OnClick1()
		{
			this.AddDigit(1);
		}

		public void OnClick2()
		{
			this.AddDigit(2);
		}

		public void OnClick3()
		{
			this.AddDigit(3);
		}

		public void OnClick4()
		{
			this.AddDigit(4);
		}

		public void OnClick5()
		{
			this.AddDigit(5);
		}

		public void OnClick6()
		{
			this.AddDigit(6);
		}

		public void OnClick7()
		{
			this.AddDigit(7);
		}

		public void OnClick8()
		{
			this.AddDigit(8);
		}

		public void OnClick9()
		{
			this.AddDigit(9);
		}

		public void OnClick0()
		{
			this.AddDigit(0);
		}
	}
}
