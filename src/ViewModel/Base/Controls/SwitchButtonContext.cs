/*
 * Holds an on/off flag for a toggle button. Set returns the same instance so the call can be
 * chained when the button is created, and OnSwitch inverts the current flag.
 */
namespace Assets.ViewModel.Base.Controls
{
    using Assets.ViewModel.Base.Common.Contextes;
    using Assets.ViewModel.Base.Common.Contextes.Core;

    using JetBrains.Annotations;

    public class SwitchButtonContext : SimpleContext
    {
        #region Fields and Properties

        public readonly BoolProperty IsOn = new BoolProperty();

        #endregion

        #region Public Methods and Operators

        [NotNull]
        public SwitchButtonContext Set(bool isOn)
        {
            this.IsOn.Set(isOn);
            return this;
        }

        public void OnSwitch()
        {
            this.IsOn.Set(!this.IsOn);
        }

        #endregion
    }
}
