/*
 * Formats a single resource amount for display and tracks whether it should be shown. SetValue
 * floors the amount to an integer and can pass it through NumbersProcessing. It then joins it with
 * a suffix using Format and refreshes Visibility. IsEnough is updated on every call, even when the
 * text is unchanged, and Visibility depends on IsHideEmpty and the stored value.
 */
namespace Assets.ViewModel.Base.Controls
{
    using System;
    using System.Globalization;

    using Assets.Model.Base.Gameplay.Common;
    using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
    using Assets.ViewModel.Base.Common.Contextes;
    using Assets.ViewModel.Base.Common.Contextes.Core;

    public class ResourceContext : SimpleContext
    {
        #region Fields and Properties

        public readonly StringProperty Value = new StringProperty();

        public readonly BoolProperty Visibility = new BoolProperty();

        public Func<int, string> NumbersProcessing;

        public readonly BoolProperty IsEnough = new BoolProperty();

        private int _value;

        private string _postValue;

        private bool _isHideEmpty = true;

        private string _format = "{0}{1}";

        #endregion

        #region Constructors and Destructors

        public ResourceContext(bool isHideEmpty = true)
        {
            _isHideEmpty = isHideEmpty;
        }

        #endregion

        #region Public Properties

        public bool IsHideEmpty
        {
            get
            {
                return _isHideEmpty;
            }
            set
            {
                _isHideEmpty = value;
                this.UpdateVisability();
            }
        }

        public string Format
        {
            get
            {
                // A null or empty format falls back to the default, which puts the number at
                // placeholder 0 and the suffix at placeholder 1.
                return !string.IsNullOrEmpty(_format) ? _format : "{0}{1}";
            }
            set
            {
                _format = value;
            }
        }

        public bool IsVisible
        {
            get
            {
                // With hiding on, 0.9 floors to 0 and is hidden, while 1.2 floors to 1 and is
                // shown; negative amounts are hidden as well.
                return !this.IsHideEmpty || _value >= 1;
            }
        }

        #endregion

        #region Public Methods and Operators

        public void SetValue(double value, string postValue = "", bool isEnough = true)
        {
            this.IsEnough.Set(isEnough);
            var roundValue = System.Math.Floor(value);
            // Skips the update when the floored amount and suffix match the stored ones. A change
            // to Format or NumbersProcessing therefore only shows after the value or suffix
            // changes.
            if (this._value == roundValue && this._postValue == postValue)
            {
                return;
            }

            // Flooring before the cast rounds negatives down, so -0.5 becomes -1 instead of the 0
            // a plain cast would give.
            this._value = (int)roundValue;
            this._postValue = postValue ?? string.Empty;

            
            string stringValue = NumbersProcessing == null ? this._value.ToString(CultureInfo.InvariantCulture) : NumbersProcessing(this._value);

            this.Value.Set(string.Format(this.Format, stringValue, this._postValue));
            this.UpdateVisability();
        }
        #endregion

        private void UpdateVisability()
        {
            Visibility.Set(IsVisible);
        }
    }
}
