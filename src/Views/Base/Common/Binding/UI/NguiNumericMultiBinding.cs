/*
 * Multi-property binding over double values: it supplies a NumericPropertiesHelper to read the
 * properties and, on each change, passes the whole Values array to the subclass's ApplyNewValue
 * before BaseOnChange.
 */
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Common.Binding.Core.Helpers;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.UI
{
    [System.Serializable]
    public abstract class NguiNumericMultiBinding : NguiMultiPropertiesBinding<double>
    {
        protected override PropertiesHelper<double> CreateHelper()
        {
            return new NumericPropertiesHelper();
        }
        
        protected abstract void ApplyNewValue(double[] values);

        protected override void OnChange()
        {
            ApplyNewValue(Values);
            BaseOnChange();
        }
    }
}
