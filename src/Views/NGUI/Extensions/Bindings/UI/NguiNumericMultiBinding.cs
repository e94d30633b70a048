/*
 * Base for bindings that read several numeric properties through a NumericPropertiesHelper, pass
 * all current values as one array to the subclass's ApplyNewValue, and then run BaseOnChange.
 */
using System;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [Serializable]
    public abstract class NguiNumericMultiBinding : MultiPropertiesBinding<double>
    {
        protected abstract void ApplyNewValue(double[] values);

        protected override PropertiesHelper<double> CreateHelper()
        {
            return new NumericPropertiesHelper();
        }

        protected override void OnChange()
        {
            ApplyNewValue(Values);
            BaseOnChange();
        }
    }
}
