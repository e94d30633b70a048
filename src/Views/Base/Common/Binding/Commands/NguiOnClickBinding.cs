/*
 * Invokes the bound command on a click, whether it arrives through the IUIClick interface or
 * through an OnClick message.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.Commands
{
    [AddComponentMenu("NGUI/NData/OnClick Binding")]
    public class NguiOnClickBinding : NguiCommandBinding, IUIClick
    {
        void IUIClick.Click()
        {
            InvokeCommand();
        }

        protected virtual void OnClick()
        {
            InvokeCommand();
        }
    }
}
