/*
 * Routes IUIClick clicks to a virtual OnClick, which by default invokes the bound command;
 * subclasses override it.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Bindings.Commands
{
    [AddComponentMenu("NGUI/NData/OnClick Binding")]
    public class OnClickBinding : Core.CommandBinding, IUIClick
    {
        void IUIClick.Click()
        {
            OnClick();
        }

        protected virtual void OnClick()
        {
            base.InvokeCommand();
        }
    }
}
